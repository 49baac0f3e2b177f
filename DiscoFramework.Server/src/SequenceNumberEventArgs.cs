using System;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// This class is used to carry the sequence number of the received messages.
    /// </summary>
    public class SequenceNumberEventArgs : EventArgs
    {
        private IPAddress senderIP;
        private string senderName;
        private int receivedSequenceNumber;

        public string SenderName
        {
            get { return senderName; }
            set { senderName = value; }
        }        

        /// <summary>
        /// This member is used to get or set the IP address of the sender 
        /// </summary>
        public IPAddress SenderIP
        {
            get { return senderIP; }
            set { senderIP = value; }
        }

        /// <summary>
        /// This member is used to get or set the sequence number of the sender 
        /// </summary>
        public int ReceivedSequenceNumber
        {
            get { return receivedSequenceNumber; }
            set { receivedSequenceNumber = value; }
        }

    }
}
