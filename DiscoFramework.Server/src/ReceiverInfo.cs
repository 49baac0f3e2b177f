/*
 * Keeps a receiver's events with a disconnected flag and the times it dropped and came back; the
 * properties only pass values through, with no checks between them.
 */
using System;
using System.Collections.Generic;


namespace DiscoFramework
{
    public class ReceiverInfo
    {
        public List<Event> EventList;
        bool disconnected;
        DateTime discoTime;
        DateTime reConnectionTime;

        public bool Disconnected
        {
            get { return disconnected; }
            set { disconnected = value; }
        }

        public DateTime DisconnectionTime
        {
            get { return discoTime; }
            set { discoTime = value; }
        }

        public DateTime ReconnectionTime
        {
            get { return reConnectionTime; }
            set { reConnectionTime = value; }
        }

        public ReceiverInfo()
        {
            // The list starts empty here, but as a public field it can later be replaced, even
            // with null.
            EventList = new List<Event>();
        }
    }
}
