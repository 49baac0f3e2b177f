using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace DiscoFramework
{
    public class DISCOFramework
    {
        private static DISCOFramework instance;
        private EventQueue _eventQueue;                
        private bool _connected;
        private IPAddress _serverIP;
        private int _serverPort;
        private IPAddress _localClientIP;
        private string _localClientNetworkName;
        private ReconnectionManager _reconnectionManager; //Handles reconnection
        private int _sequenceNumber; // Sequence number used for message seperation
        private Replayer _replayerObj;
        #region Event Declaration
        public event CommandReceivedEventHandler CommandReceived;
        public event ReplayEventHandler ReplayEvents;
        public event ConnectingSuccessedEventHandler ConnectingSuccessed;
        public event ConnectingFailedEventHandler ConnectingFailed;
        #endregion
        public StreamWriter FeedThrougWriter;

        private bool _withMessageStoring;

        /// <summary>
        /// Backed by _withMessageStoring; only read in Initialization, so changing it afterwards
        /// has no effect on the reconnection manager.
        /// </summary>
        public bool WithMessageStoring
        {
            get { return _withMessageStoring; }
            set { _withMessageStoring = value; }
        }

        public Replayer ReplayerObj
        {
            get { return _replayerObj; }
            set { _replayerObj = value; }
        }

        public void AddReplayerPlugin(ReplayerPlugin rp)
        {
            // ReplayerObj is set in the constructor to the shared Replayer.Instance, so plug-ins
            // added here go to that single shared replayer.
            ReplayerObj.AddReplayerPlugin(rp);
        }

        private bool _alredayFeedthroughMeasured = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public DISCOFramework()
        {
            ReplayerObj = Replayer.Instance;
        }

        /// <summary>
        /// Sequence number is used when suppoting message seperation
        /// </summary>
        public int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }

        /// <summary>
        /// Creates a singleton of the DiscoTech framework
        /// </summary>
        public static DISCOFramework Instance
        {
            get
            {
                if (instance == null)
                    instance = new DISCOFramework();
                return instance;
            }
        }

        /// <summary>
        /// Initializing framework
        /// </summary>
        /// <param name="serverIP"> IP address of the server</param>
        /// <param name="serverPort"> Port number</param>
        public void Initialization(IPAddress serverIP, int serverPort)
        {
            // Set server endpoint
            NetworkEndPoint.Instance.setServerEndpoint(serverIP, serverPort, "none");

            ServerIP = serverIP;
            ServerPort = serverPort;
            SequenceNumber = 0;
            _eventQueue = EventQueue.Instance;

            // The reconnection manager is created only if WithMessageStoring is already true, so
            // that property has to be set before calling Initialization.
            if (WithMessageStoring)
                _reconnectionManager = ReconnectionManager.Instance; //Initialzies the reconnection manager

            // Register the networkendpoint with the framework; a second Initialization removes
            // the handlers of the first, so each event is raised once.
            NetworkEndPoint.Instance.CommandReceived -= new CommandReceivedEventHandler(_netwrokEndPoint_CommandReceived);
            NetworkEndPoint.Instance.CommandReceived += new CommandReceivedEventHandler(_netwrokEndPoint_CommandReceived);
            NetworkEndPoint.Instance.ConnectingSuccessed -= new ConnectingSuccessedEventHandler(_netwrokEndPoint_ConnectingSuccessed);
            NetworkEndPoint.Instance.ConnectingSuccessed += new ConnectingSuccessedEventHandler(_netwrokEndPoint_ConnectingSuccessed);
            NetworkEndPoint.Instance.ConnectingFailed -= new ConnectingFailedEventHandler(_netwrokEndPoint_ConnectingFailed);
            NetworkEndPoint.Instance.ConnectingFailed += new ConnectingFailedEventHandler(_netwrokEndPoint_ConnectingFailed);

            //Register the replayer with the framework
            Replayer.Instance.ReplayEvent -= new ReplayEventHandler(Instance_ReplayEvent);
            Replayer.Instance.ReplayEvent += new ReplayEventHandler(Instance_ReplayEvent);
        }

        public void Instance_ReplayEvent(object sender, ReplayEventArgs re)
        {
            if (ReplayEvents != null)
                ReplayEvents(sender, re);
        }

        /// <summary>
        /// Trigger when network endpoint receives a command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void _netwrokEndPoint_CommandReceived(object sender, CommandEventArgs e)
        {
            if (CommandReceived != null)
                CommandReceived(this, e);
        }

        /// <summary>
        /// Trigger when the client application is successfully connected to the server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void _netwrokEndPoint_ConnectingSuccessed(object sender, EventArgs e)
        {
            if (ConnectingSuccessed != null)
                ConnectingSuccessed(this, e);
        }

        /// <summary>
        /// Trigger when client application fails to connect to the server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void _netwrokEndPoint_ConnectingFailed(object sender, EventArgs e)
        {
            if (ConnectingFailed != null)
                ConnectingFailed(this, e);
        }

        /// <summary>
        /// Send an event as a command to the server for sharing with other client applications
        /// </summary>
        /// <param name="cmd">Command object that contains an event</param>
        public void SendCommand(Command cmd)
        {
            // The timestamp is overwritten here with the local clock at send time, so any
            // TimeStamp the caller set on cmd is discarded.
            cmd.TimeStamp = System.DateTime.Now;
            NetworkEndPoint.Instance.SendCommand(cmd);
        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="message">Message</param>
        public void SendMessage(string message)
        {
            // Messages are always addressed to IPAddress.Broadcast, so every connected client
            // receives them rather than a single peer.
            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, message);
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            // The counter advances after each send but is never written into the outgoing text
            // here, so it only counts messages sent since Initialization reset it to 0.
            SequenceNumber += 1; //Increment the sequence number
        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="MessageTag">Message Tag</param>
        /// <param name="Data1">Data1</param>
        public void SendMessage(string MessageTag, string Data1)
        {
            ApplicationEvent appevent = new ApplicationEvent();
            appevent.Timestamp = System.DateTime.Now;
            appevent.Data1 = Data1;
            appevent.MessageTypeTag = MessageTag;          
            
            // The payload is whatever ApplicationEvent.ToString produces. It must stay in the
            // comma layout that FormingDiscoEventFromMetaData parses on the receiving side.
            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, appevent.ToString());
            // Command.TimeStamp is set again inside SendCommand, so this assignment and the one on
            // the event are not the same instant.
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            SequenceNumber += 1; //Increment the sequence number
        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="MessageTag">Message Tag</param>
        /// <param name="Data1">Data1</param>
        /// <param name="Data2">Data2</param>
        public void SendMessage(string MessageTag, string Data1, string Data2)
        {
            ApplicationEvent appevent = new ApplicationEvent();
            appevent.Timestamp = System.DateTime.Now;
            appevent.Data1 = Data1;
            appevent.Data2 = Data2;
            appevent.MessageTypeTag = MessageTag;
            
            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, appevent.ToString());
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            SequenceNumber += 1; //Increment the sequence number
        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="MessageTag">Message Tag</param>
        /// <param name="Data1">Data1</param>
        /// <param name="Data2">Data2</param>
        /// <param name="Data3">Data3</param>
        public void SendMessage(string MessageTag, string Data1, string Data2, string Data3)
        {
            ApplicationEvent appevent = new ApplicationEvent();
            appevent.Timestamp = System.DateTime.Now;
            appevent.Data1 = Data1;
            appevent.Data2 = Data2;
            appevent.Data3 = Data3;
            appevent.MessageTypeTag = MessageTag;
          
            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, appevent.ToString());
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            SequenceNumber += 1; //Increment the sequence number
        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="MessageTag">Message Tag</param>
        /// <param name="Data1">Data1</param>
        /// <param name="Data2">Data2</param>
        /// <param name="Data3">Data3</param>
        /// <param name="Data4">Data4</param>
        public void SendMessage(string MessageTag, string Data1, string Data2, string Data3, string Data4)
        {
            ApplicationEvent appevent = new ApplicationEvent();
            appevent.Timestamp = System.DateTime.Now;
            appevent.Data1 = Data1;
            appevent.Data2 = Data2;
            appevent.Data3 = Data3;
            appevent.Data4 = Data4;
            appevent.MessageTypeTag = MessageTag;

            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, appevent.ToString());
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            SequenceNumber += 1; //Increment the sequence number

        }

        /// <summary>
        /// Send a message to the server (To share with other clients)
        /// </summary>
        /// <param name="MessageTag">Message Tag</param>
        /// <param name="Data1">Data1</param>
        /// <param name="Data2">Data2</param>
        /// <param name="Data3">Data3</param>
        /// <param name="Data4">Data4</param>
        /// <param name="Data5">Data5</param>
        public void SendMessage(string MessageTag, string Data1, string Data2, string Data3, string Data4, string Data5)
        {
            ApplicationEvent appevent = new ApplicationEvent();
            appevent.Timestamp = System.DateTime.Now;
            appevent.Data1 = Data1;
            appevent.Data2 = Data2;
            appevent.Data3 = Data3;
            appevent.Data4 = Data4;
            appevent.Data5 = Data5;
            appevent.MessageTypeTag = MessageTag;
            
            Command cmd = new Command(CommandType.Message, IPAddress.Broadcast, appevent.ToString());
            cmd.TimeStamp = System.DateTime.Now;
            SendCommand(cmd);
            SequenceNumber += 1; //Increment the sequence number
        }

        /// <summary>
        /// This method forms the DiscoFramework event from an meta data packation received from the DISCOTech server 
        /// Meta data packation is a text string that contains all the events data
        /// </summary>
        /// <param name="MetaData">Meta data packation</param>
        /// <param name="withSN">Whether or not it is with sequence number for message seperation purpose</param>
        /// <returns></returns>
        public ApplicationEvent FormingDiscoEventFromMetaData(string MetaData, bool withSN)
        {
            ApplicationEvent discEvent = new ApplicationEvent();
            // Incoming metadata is comma-separated, so a data field that itself contains a comma
            // is split into extra fields and shifts every later value. The sender side never
            // escapes commas in Data1..Data5.
            string[] SplittedStr = MetaData.Split(',');


            // Layout without a sequence number is "tag,timestamp,data1..dataN", so the data count
            // is Length - 2. For example "Chat,5248…,hi,there" gives 4 parts, so it takes case 2
            // with Data1 = "hi" and Data2 = "there".
            if (!withSN) //Contains only the event meta data
            {
                discEvent.MessageTypeTag = SplittedStr[0];
                // The timestamp field must be the Int64 form produced by DateTime.ToBinary. Any
                // other text makes Convert.ToInt64 throw, and a string with no comma throws
                // IndexOutOfRange here.
                discEvent.Timestamp = System.DateTime.FromBinary(System.Convert.ToInt64(SplittedStr[1]));

                // A count outside 1 to 10 matches no case. A packet with more than ten data
                // fields, or with none, therefore returns an event carrying only the tag and
                // timestamp, with every Data field left unset and no error raised.
                switch (SplittedStr.Length - 2) //Contains the event data it self
                {
                    // Data fields are indexed from the end of the array, so DataK always maps to
                    // the K-th field after the header regardless of header size.
                    case 1: discEvent.Data1 = SplittedStr[SplittedStr.Length - 1]; break;
                    case 2: discEvent.Data1 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 3: discEvent.Data1 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 4: discEvent.Data1 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 5: discEvent.Data1 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 6: discEvent.Data1 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 7: discEvent.Data1 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 8: discEvent.Data1 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 9: discEvent.Data1 = SplittedStr[SplittedStr.Length - 9];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data9 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 10: discEvent.Data1 = SplittedStr[SplittedStr.Length - 10];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 9];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data9 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data10 = SplittedStr[SplittedStr.Length - 1];
                        break;
                }
            }
            else //If with message seperation - extra sequence number included
            {
                // Layout with a sequence number is "tag,timestamp,seq,data1..dataN", so the data
                // count is Length - 3. For example "Chat,5248…,7,hi" gives 4 parts, so it takes
                // case 1 with SequenceNumber = 7.
                discEvent.MessageTypeTag = SplittedStr[0];
                discEvent.Timestamp = System.DateTime.FromBinary(System.Convert.ToInt64(SplittedStr[1]));
                // int.Parse throws on a non-numeric third field. Calling with withSN = true on a
                // packet that has no sequence field therefore fails, or silently swallows Data1 if
                // it happens to be numeric.
                discEvent.SequenceNumber = int.Parse(SplittedStr[2]);

                // As in the other branch, only 1 to 10 data fields are assigned; any other count
                // leaves every Data field empty.
                switch (SplittedStr.Length - 3) //Contains the event data it self
                {
                    case 1: discEvent.Data1 = SplittedStr[SplittedStr.Length - 1]; break;
                    case 2: discEvent.Data1 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 3: discEvent.Data1 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 4: discEvent.Data1 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 5: discEvent.Data1 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 6: discEvent.Data1 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 7: discEvent.Data1 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 8: discEvent.Data1 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 9: discEvent.Data1 = SplittedStr[SplittedStr.Length - 9];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data9 = SplittedStr[SplittedStr.Length - 1];
                        break;
                    case 10: discEvent.Data1 = SplittedStr[SplittedStr.Length - 10];
                        discEvent.Data2 = SplittedStr[SplittedStr.Length - 9];
                        discEvent.Data3 = SplittedStr[SplittedStr.Length - 8];
                        discEvent.Data4 = SplittedStr[SplittedStr.Length - 7];
                        discEvent.Data5 = SplittedStr[SplittedStr.Length - 6];
                        discEvent.Data6 = SplittedStr[SplittedStr.Length - 5];
                        discEvent.Data7 = SplittedStr[SplittedStr.Length - 4];
                        discEvent.Data8 = SplittedStr[SplittedStr.Length - 3];
                        discEvent.Data9 = SplittedStr[SplittedStr.Length - 2];
                        discEvent.Data10 = SplittedStr[SplittedStr.Length - 1];
                        break;
                }
            }           
            return discEvent;
        }

       
        /// <summary>
        /// LocalClientIP
        /// </summary>
        public IPAddress LocalClientIP
        {
            // Read live from the network endpoint, not from a stored field, so it reflects the
            // endpoint's current address.
            get { return NetworkEndPoint.Instance.IP; }
        }

        /// <summary>
        /// Local client network name - this is used when sending responses to the server
        /// </summary>
        public string LocalClientName
        {
            get { return _localClientNetworkName; }
            set { 
                _localClientNetworkName = value;
                NetworkEndPoint.Instance.NetworkName = value;
            }
        }

        /// <summary>
        /// IP address of the server
        /// </summary>
        public IPAddress ServerIP
        {
            get { return _serverIP; }
            set { _serverIP = value; }
        }

        /// <summary>
        /// Port number
        /// </summary>
        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        /// <summary>
        /// return true if framework is connected to the DiscoTech server
        /// </summary>
        public bool Connected 
        {
            get { return NetworkEndPoint.Instance.Connected; }
        }

        /// <summary>
        /// Disconnect from the server and stop listening to message.
        /// </summary>
        public void Disconnect()
        {
            NetworkEndPoint.Instance.Disconnect();            
        }

        public void CloseDiscoTech()
        {
        }

        /// <summary>
        /// Connects to the server
        /// </summary>
        public void ConnectToServer()
        {
            NetworkEndPoint.Instance.ConnectToServer();
        }
    }
}
