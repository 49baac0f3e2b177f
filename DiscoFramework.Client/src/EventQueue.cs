using System.Collections.Generic;

namespace DiscoFramework
{
    /// <summary>
    /// The event queue. Stores all the messages that are targeting the application
    /// </summary>
    public class EventQueue
    {
        private List<ApplicationEvent> _events;
        private static EventQueue instance;

       

        /// <summary>
        /// singleton pattern for the Event Queue
        /// </summary>
        public static EventQueue Instance
        {
            get
            {
                if (instance == null)
                    instance = new EventQueue();
                return instance;
            }
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public EventQueue()
        {
            _events = new List<ApplicationEvent>();
            #region Event Registration
            // Reconnection notices from the endpoint are relayed through this queue's own
            // ClientReconnected event.
            NetworkEndPoint.Instance.ClientReconnected +=new ReconnectEventHandler(Instance_ClientReconnected);
            #endregion
        }

        /// <summary>
        /// Return a list of event that came to this client.
        /// </summary>
        /// <returns></returns>
        public List<ApplicationEvent> getStoredEvents()
        {
            // Returns the live list, not a copy, so callers' changes alter the queue itself.
            return _events;
        }

        public event ReconnectEventHandler ClientReconnected;

        public void Instance_ClientReconnected(object sender, CommandEventArgs e)
        {
            if (ClientReconnected != null)
                ClientReconnected(sender, e);
        }

        /// <summary>
        /// Add a new event to the event queue
        /// </summary>
        /// <param name="cl"></param>
        public void AddEvent(ApplicationEvent cl)
        {
            // Events are appended in arrival order and never removed here. The replayers copy and
            // remove them under the same lock, so none is lost while they are being replayed.
            lock (_events)
                _events.Add(cl);
        }
    }
}
