using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;


namespace DiscoFramework
{
    /// <summary>
    /// Description of ReconnectionManager.
    /// </summary>
    public class ReconnectionManager
    {
        private static ReconnectionManager instance;
        //sortedlist of received events for a certain datasender
        public SortedList<int,ApplicationEvent> ReconnectedEvents;
        
        //We use this variable to determine if the last event was of the type "Reconnect"
        bool _reconnected = false;
        
        /// <summary>
        /// Created on first access. Creating it also starts the heartbeat when message storing is
        /// on.
        /// </summary>
        public static ReconnectionManager Instance
        {
            get
            {
                if(instance==null)
                    instance = new ReconnectionManager();
                return instance;
            }
        }
        
        /// <summary>
        /// When WithMessageStoring is off, no heartbeat runs and ReconnectedEvents stays null.
        /// </summary>
        public ReconnectionManager()
        {
            if(DISCOFramework.Instance.WithMessageStoring)
            {
                BackgroundWorker heartBeatSender = new BackgroundWorker();
                heartBeatSender.WorkerSupportsCancellation = true;
                heartBeatSender.DoWork += new DoWorkEventHandler(heartBeatSender_DoWork);
                heartBeatSender.RunWorkerAsync();
                ReconnectedEvents = new SortedList<int, ApplicationEvent>();
            }
        }
        
        public bool Reconnected
        {
            get{return _reconnected;}
            set{_reconnected = value;}
        }
        
        //subscribe to reconnect Events from the Networkendpoint
        public void Subscribe(NetworkEndPoint cm)
        {
            cm.ReconnectEvent += new ReconnectEventHandler(cm_ReconnectEvent);
        }
        
        //this just reacts to the received reconnect signal
        public void cm_ReconnectEvent(object sender, CommandEventArgs e)
        {
            string CommandInfo = e.Command.MetaData;
            string [] EventInfo = CommandInfo.Split('&');
        }

        //method used by the heart beat thread to constantly send the own sequence number to inform other users and the DISCO hub
        //of the last event sent
        public void heartBeatSender_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs for the life of the process. Every 2000 ms it sends the current sequence number
            // to the server.
            while(true)
            {
                Thread.Sleep(2000);
                // Nothing is sent until the sequence number is above zero, so zero and negative
                // values are never reported.
                if(DISCOFramework.Instance.SequenceNumber>0)
                {
                    Command c= new Command(CommandType.HeartBeat, NetworkEndPoint.Instance.ServerIP, DISCOFramework.Instance.SequenceNumber.ToString());
                    NetworkEndPoint.Instance.SendCommand(c);
                }
            }
        
        }
    }
}
