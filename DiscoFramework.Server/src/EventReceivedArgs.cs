using System;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// This class is used to carry the received events as well as the senders IP address.
    /// </summary>
    public class EventReceivedArgs : EventArgs
    {
        private string msg;
        private string senderName;
        private IPAddress receiverIP;
        private IPAddress senderIP;
        private int seqNumber;

        /// <summary>
        /// Property to get or set the sequence number 
        /// </summary>
        public int SequenceNumber
        {
            get { return seqNumber; }
            set { seqNumber = value; }
        }

        /// <summary>
        /// Property to get or set the received messaege
        /// </summary>
        public string Message
        {
            get { return msg; }
            set { msg = value; }
        } 

        /// <summary>
        /// Property to get or set the senders IP address
        /// </summary>
        public IPAddress SenderIP
        {
            get { return senderIP; }
            set { senderIP = value; }
        }

        public string SenderName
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

        /// <summary>
        /// Constructor that takes the message and builds the class
        /// </summary>
        /// <param name="msg">This is the message</param>
        public EventReceivedArgs(string msg)
        {
            Message = msg;
        }
    }
}
