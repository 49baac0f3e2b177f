/*
 * Collects events for one sender, along with its name, address, message text and a last-sent
 * sequence number. Events are appended through AddEvent and read back through getEvents.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace DiscoFramework
{
    public class SenderEventInfo
    {
        List<Event> _lstEvent;
        string message;
        string senderName;
        IPAddress senderIP;
        int lastSN;

        /// <summary>
        /// No code here updates this, not even AddEvent, so callers must set it themselves.
        /// </summary>
        public int LastSentSN
        {
            get { return lastSN; }
            set { lastSN = value; }
        }

        /// <summary>
        /// Each call appends a new Event in call order, with no check for repeated sequence
        /// numbers.
        /// </summary>
        public void AddEvent(string msg, int sequenceNumber, DateTime ert)
        {
            Event e = new Event(msg, sequenceNumber, ert);
            _lstEvent.Add(e);
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so caller changes alter this sender's
        /// events.
        /// </summary>
        public List<Event> getEvents()
        {
            return _lstEvent;
        }

        public SenderEventInfo()
        {
            _lstEvent = new List<Event>();
        }

        public String Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        public String SenderName
        {
            get
            {
                return senderName;
            }
            set
            {
                senderName = value;
            }
        }

        public IPAddress SenderIP
        {
            get
            {
                return senderIP;
            }
            set 
            {
                senderIP = value;
            }
        }
    }
}
