using System;
using System.Collections.Generic;
using System.Net;


namespace DiscoFramework
{
    /// <summary>
    /// The values are in seconds as doubles, from 0.01 (10 ms) up to 300; ST and LT name the short
    /// and long groups.
    /// </summary>
    public class DisconnectionPeriod
    {
        #region Constant disconnection periods
        public const double DisconnectionPeriod_ST1 = 0.01; //10 MilliSeconds
        public const double DisconnectionPeriod_ST2 = 1; //1  Second
        public const double DisconnectionPeriod_ST3 = 5; //5  Seconds
        public const double DisconnectionPeriod_ST4 = 10; //10  Seconds
        public const double DisconnectionPeriod_LT1 = 30; //30  Seconds
        public const double DisconnectionPeriod_LT2 = 60; //60  Seconds
        public const double DisconnectionPeriod_LT3 = 300; //300  Seconds
        #endregion
    }

    /// <summary>
    /// This class contains the information about the remote clients in the DISCOTech network. 
    /// </summary>
    public class RemoteClientInfo
    {
        private IPAddress ipadd;
        private DateTime discoTime;
        private DateTime reconTime;
        private bool disconnected; //  True if the remote client is disconnected. 
        private bool reconnected; //  True if the remote has just reconnected
        private string nName;

        public RemoteClientInfo() //Constructor
        {
            // MinValue marks a client that has never disconnected or reconnected yet.
            discoTime = DateTime.MinValue;
            reconTime = DateTime.MinValue;
        }

        /// <summary>
        /// The IP address of the remote client. 
        /// </summary>
        public IPAddress IP
        {
            get { return ipadd; }
            set { ipadd = value; }
        }

        /// <summary>
        /// Tells whether or not the remote client is disconnected 
        /// </summary>
        public bool Disconnected
        {
            get { return disconnected; }
            set { disconnected = value; }
        }

        /// <summary>
        /// Tells whether or not the remote client is just reconnected
        /// </summary>
        public bool Reconnected
        {
            get { return reconnected; }
            set { reconnected = value; }
        }

        /// <summary>
        /// Time that the remote client was disconnected from the network
        /// </summary>
        public DateTime DisconnectionTime
        {
            get { return discoTime; }
            set { discoTime = value; }
        }

        /// <summary>
        /// Time that the remote client was reconnected to the network
        /// </summary>
        public DateTime ReconnectionTime
        {
            get { return reconTime; }
            set { reconTime = value; }
        }

        /// <summary>
        /// Network name of the remote client 
        /// </summary>
        public string NetworkName
        {
            get { return nName; }
            set { nName = value; }
        }

    }

    public class ReonnectionMessagePlayer
    {
        private static ReonnectionMessagePlayer instance;
        public List<RemoteClientInfo> RemoteClients;
        DateTime _disConnectionTime;
        bool _disconnect;
        int msgCount;
        int seqNo;
        bool reconntedFlag;
        string[] reconMsg;


        /// <summary>
        /// The time that the client was disconnected form the DISCOTech network. 
        /// </summary>
        public DateTime DisconnectionTime
        {
            get { return _disConnectionTime; }
            set { _disConnectionTime = value; }
        }

        /// <summary>
        /// Whether or not the client was disconnected. 
        /// </summary>
        public bool Disconnect
        {
            get { return _disconnect; }
            set { _disconnect = value; }
        }

        public ReonnectionMessagePlayer()
        {
            Reconnected = false;
            MessageCount = 0;
            // The buffer has a fixed 100 slots; nothing shown here stores messages into it or
            // grows it.
            reconMsg = new string[100];
            RemoteClients = new List<RemoteClientInfo>();
        }           

        public int MessageCount
        {
            get { return msgCount; }
            set { msgCount = value; }
        }
              

        /// <summary>
        /// Subscribes to reconnection message 
        /// </summary>
        /// <param name="cm">Network endpoint</param>
        public void Subscribe(NetworkEndPoint cm)
        {
            // Every call adds another handler, so subscribing the same endpoint twice parses each
            // reconnection message twice.
            cm.ReconnectEvent += new ReconnectEventHandler(cm_ReconnectEvent);
        }

        /// <summary>
        /// Creates a singleton of the class
        /// </summary>
        public static ReonnectionMessagePlayer Instance
        {
            get
            {
                if (instance == null)
                    instance = new ReonnectionMessagePlayer();
                return instance;
            }
        }
        #region Main Event Handler & Reconnection Message Re-transmission
       
        /// <summary>
        /// Handles incoming reconnection messages.
        /// It extracts the sequence number and sets it to SequenceNumber property.
        /// </summary>
        /// <param name="sender">NetworkEndpoint</param>
        /// <param name="e">Command event args</param>
        public void cm_ReconnectEvent(object sender, CommandEventArgs e)
        {
            String[] dataStr = e.Command.MetaData.Split('&');
            SequnceNumber = Int32.Parse(dataStr[0]);
        }      


        /// <summary>
        /// Sequence number of the last reconnection message received.
        /// </summary>
        public int SequnceNumber
        {
            get { return seqNo; }
            set { seqNo = value; }
        }

        /// <summary>
        /// Tells whether or not it just recconected. 
        /// </summary>
        public bool Reconnected
        {
            get { return reconntedFlag; }
            set { reconntedFlag = value; }
        }

        public string[] ReconnectedMsg
        {
            get { return reconMsg; }
            set { reconMsg = value; }
        }
        #endregion
    }
}
