/*
 * Carries one replayed ApplicationEvent.
 */
using System;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// This is the class that will carry replay events. 
    /// </summary>
    public class ReplayEventArgs : EventArgs
    {
        private string _msg;
        private string _senderName;
        private IPAddress _senderIP;
        private ApplicationEvent _appEvent;
        public ReplayEventArgs()
        {
            // Pre-filled with an empty event whose sequence number is -1, so ReceivedEvent is not
            // null before a sender replaces it.
            ReceivedEvent = new ApplicationEvent();
        }

        public ApplicationEvent ReceivedEvent
        {
            get { return _appEvent; }
            set { _appEvent = value; }
        }        
    }
}
