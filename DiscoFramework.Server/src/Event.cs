using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Drawing;

namespace DiscoFramework
{
    /// <summary>
    /// This is the class that will be used to pass the events around the framework. 
    /// The event has all the required information for the event to be sent to all other nodes in the channel. 
    /// </summary>
    [Serializable]
    public class Event
    {
        private int _sequenceNumber;
        private string _message;
        private string _eventReceivedTime;
        private string _senderName;
        private string _senderIP;
        private string _timeStamp;
        private Bitmap _bitmap;

        /// <summary>
        /// An estimate: message length plus 4 for the sequence number, plus the lengths of the
        /// stored sender name, sender IP and received-time strings. Message must not be null.
        /// </summary>
        public long GetSize()
        {
            long sizeInBytes = 0;
            sizeInBytes += this.Message.Length;
            sizeInBytes += 4;
            if (_senderName != null)
                sizeInBytes += _senderName.Length;
            if (_senderIP != null)
                sizeInBytes += _senderIP.Length;
            if (_eventReceivedTime != null)
                sizeInBytes += _eventReceivedTime.Length;

            return sizeInBytes;
        }

        /// <summary>
        /// Default constructor
        /// </summary>        
        public Event()
        {
            // "null" is a literal string marking an empty event, not a null reference.
            Message = "null";            
        }
        /// <summary>
        /// Constructor to create an event that will be sent by the user. This constructor doesnt set the sender name, IP and time stamp but assumes the user will
        /// set it. 
        /// </summary>
        /// <param name="msg">This is the message that will be sent</param>
        /// <param name="sn">This is the sequence number of the event</param>
        public Event(string msg, int sn, DateTime ert)
        {
            Message = msg;
            SequenceNumber = sn;
            EventReceivedTime = ert;
        }
        /// <summary>
        /// This is used to set or get the Message part of the event
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        /// <summary>
        /// This will will be used to set or get the sequence number.
        /// </summary>
        public int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }
        public DateTime EventReceivedTime
        {
            // Stored as round-trip text, to the tick and whatever the culture. Reading it throws
            // if it was never set.
            get { return DateTime.Parse(this._eventReceivedTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
            set { this._eventReceivedTime = value.ToString("o"); }
        }
        public String SenderName
        {
            get { return _senderName; }
            set { _senderName = value; }
        }
        public IPAddress SenderIP
        {
            // Throws if no sender IP has been set.
            get { return IPAddress.Parse(this._senderIP); }
            set { this._senderIP = value.ToString();  }
        }
        public DateTime Timestamp
        {
            get { return DateTime.Parse(this._timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
            set { this._timeStamp = value.ToString("o"); }
        }
    }
}
