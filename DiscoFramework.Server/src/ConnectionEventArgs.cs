using System;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// This is the class that will carry the IP address of the senders who just connected or disconnected
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        private IPAddress senderIP;
        private string senderName;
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
    }
}
