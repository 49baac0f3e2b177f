/*
 * Carries the details of a reconnecting peer: disconnection time, receiver and sender addresses,
 * sender name and a message.
 */
using System;
using System.Net;

namespace DiscoFramework
{
    public class ReconnectionEventArgs:EventArgs
    {
        private DateTime disConnectionTime;
        private IPAddress receiverIP;
        private IPAddress senderIP;
        private string senderName;
        private string msg;

        /// <summary>
        /// Reads as DateTime's default value, not a real time, until it is set.
        /// </summary>
        public DateTime DisconnectionTime
        {
            get { return disConnectionTime; }
            set { disConnectionTime = value; }

        }
        /// <summary>
        /// Both addresses stay null until assigned.
        /// </summary>
        public IPAddress ReceiverIP
        {
            get { return receiverIP; }
            set { receiverIP = value; }

        }
        public IPAddress SenderIP
        {
            get { return senderIP; }
            set { senderIP = value; }
        }
        public string SenderName
        {
            get { return senderName; }
            set { senderName = value; }
        }

        public string Message
        {
            get { return msg; }
            set { msg = value; }
        }
    }
}
