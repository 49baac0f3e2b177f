/*
 * Acts as the server-side front over one network endpoint and, when message storing is on, the
 * shared event queue. WithMessageStoring and LateComerAccomodated must be set before
 * InitializeDISCO, which builds the endpoint, opens the queue-size log that the event queue writes
 * to, and wires the endpoint's events to handlers that re-raise them as this object's own events.
 * Sending goes straight to the endpoint; SendMessage wraps text in a broadcast Message command and
 * counts it in SequenceNumber. FromingApplicationEventDiscoEvent parses comma-separated metadata
 * into an ApplicationEvent.
 */
using System;
using System.Collections.Generic;
using System.Net;

using System.IO;



namespace DiscoFramework
{
    public class DISCOFramework
    {
        Compactor               _compactor;
        List<Compactor>         _compactorList;

        NetworkEndPoint         _netwrokEndPoint;
        EventQueue              _eventQueue;
        int                     _sequenceNumber;

        IPAddress               _serverIP;
        int                     _serverPort;
        public StreamWriter     QueueLengthWriter;

        /// <summary>
        /// Created lazily by Instance. EventQueue's constructor reads LateComerAccomodated through
        /// Instance, so this is the object that must hold the settings.
        /// </summary>
        private static DISCOFramework instance;
        public event CommandReceivedEventHandler CommandReceived;
        public event DisconnectedEventHandler ClientDisconnected;
        public event ReplayEventHandler ReplayEvents;

        public static DISCOFramework Instance
        {
            get
            {
                if (instance == null)
                    instance = new DISCOFramework();
                return instance;
            }
        }

        public DISCOFramework() {SequenceNumber = 0;}                          ///// Default SN starts with 0.

        public bool WithMessageStoring
        {
            get{return _withMessageStoring;}
            set{_withMessageStoring = value;}
        }
        bool _withMessageStoring;

        public bool LateComerAccomodated
        {
            get{return _lateComerAcd;}
            set{_lateComerAcd = value;}
        }
        bool _lateComerAcd;

        public IPAddress ServerIP
        {
            get{ return _serverIP;}
            set{ _serverIP = value;}
        }

        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }
        bool _connected;

        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        /// <summary>
        /// Only SendMessage increments this; SendCommand does not, and the number is not written
        /// into the command itself.
        /// </summary>
        public int SequenceNumber
        {
            get{return _sequenceNumber;}
            set{_sequenceNumber = value;}       ///// On sending a message the sequence
                                                ///// number will increase by one.
        }

        /// <summary>
        /// Any exception is swallowed. If InitializeDISCO never ran, QueueLengthWriter is null, the
        /// Close call throws before Connected is cleared, and Connected keeps its old value.
        /// </summary>
        public void CloseDiscoTech()
        {
            try
            {
                QueueLengthWriter.Close();
                Connected = false;
            }
            catch (Exception ){}
        }

        public void InitializeDISCO(IPAddress serverIP, int serverPort)
        {
            ///// Creating Server 1) Network Endpoint(Server) 2) Send-Back to Client when Connectd ///////
            _netwrokEndPoint = new NetworkEndPoint(serverIP, serverPort);

            // Only here is _eventQueue assigned. With storing off it stays null, and AddCompactor
            // and the Compactor setter then throw NullReferenceException. Reading
            // EventQueue.Instance for the first time constructs the queue, which reads
            // LateComerAccomodated at that moment.
            if (this.WithMessageStoring == true)
                _eventQueue = EventQueue.Instance;

            ///// Set the filename and open the file
            QueueLengthWriter = new StreamWriter("MemorySize.txt");
            ///// Writes are automatically flushed to the file
            QueueLengthWriter.AutoFlush = true;

            ////// Complete Server Initialization//////
            ServerIP = serverIP;
            ServerPort = serverPort;
            // CommandReceived and ReplayEvents are re-raised with this object as sender;
            // ClientDisconnected keeps the endpoint's sender.
            _netwrokEndPoint.CommandReceived += new CommandReceivedEventHandler(On_CommandReceived);
            _netwrokEndPoint.ReplayEvents += new ReplayEventHandler(OnMessageReceived);
            _netwrokEndPoint.ClientDisconnected += new DisconnectedEventHandler(_netwrokEndPoint_ClientDisconnected);
            Connected = true;
        }

        public void AddCompactor(Compactor cmp)
        {
            // The event queue runs every compactor in its own list whenever a disconnected
            // receiver's time away falls inside that compactor's window. The Compactors property
            // below is a separate list and is not passed on.
            _eventQueue.AddCompactor(cmp);
        }

        public void _netwrokEndPoint_ClientDisconnected(object sender, DiscoFramework.ClientEventArgs e)
        {
            if (this.ClientDisconnected != null)
                ClientDisconnected(sender, e);
        }

        public void OnMessageReceived(object sender, ReplayEventArgs e)
        {
            if (ReplayEvents != null)
                ReplayEvents(this, e);
        }

        public void On_CommandReceived(object sender, CommandEventArgs e)
        {
            if (CommandReceived != null)
                CommandReceived(this, e);
        }

        public void Subscribe(ClientManager clientmanager)
        {
            // Uses EventQueue.Instance rather than _eventQueue, so it works with storing off and
            // creates the queue if needed. Call it once per ClientManager.
            EventQueue.Instance.Subscribe(clientmanager);
        }

        /// <summary>
        /// this is need to clean the log miss ordering result
        /// </summary>
        public Compactor Compactor
        {
            get { return _compactor; }
            set {_compactor = value;
                // Passes the compactor on to the event queue, so this setter needs storing on, as
                // with AddCompactor.
                _eventQueue.Compactor = this.Compactor; }
        }

        public List<Compactor> Compactors
        {
            get
            {
                return _compactorList;
            }
            set
            {
                _compactorList = value;
            }
        }

        /// <summary>
        ///  Disconnects all clients, stops listening and closes the log file.
        /// </summary>

        public void DisconnectServer()
        {
            // The endpoint is shut down first, then CloseDiscoTech closes the log writer and
            // clears Connected.
            _netwrokEndPoint.DisconnectServer();
            this.CloseDiscoTech();
        }

        /// <summary>
        /// To broadcast a command to the connected clients.
        /// </summary>
        /// <param name="cmd"></param>

        public void SendCommand(Command cmd)
        {
            _netwrokEndPoint.SendCommand(cmd);
        }
        
        /// <summary>
        /// Message will be boradcasted to all the active connections.
        /// </summary>
        /// <param name="message"></param>

        public void SendMessage(string message)
        {
            this.SendCommand(new Command(CommandType.Message, IPAddress.Broadcast, message));
            // The increment follows the send, so the first message goes out while SequenceNumber
            // is still 0. It runs only if SendCommand returns without throwing.
            SequenceNumber++;       // Sequence Number will be increased by one
        }


        /// <summary>
        /// this is used to turn the packets to the structure of ApplicationEvent
        /// </summary>
        /// <param name="MetaData"></param>
        /// <returns></returns>
        public ApplicationEvent FromingApplicationEventDiscoEvent(string MetaData, bool withSN)
        {
            ApplicationEvent e = new ApplicationEvent();

            // Expected layout: field 0 is the tag, field 1 is a DateTime.ToBinary value, field 2
            // is the sequence number when withSN is true, and the rest are 1 to 5 data fields. A
            // null MetaData throws here, outside the try.
            string[] strStateChange = MetaData.Split(',');

            try
            {
                if (!withSN)///if the sequence number is not take into account. mainly used in the mouse move
                {
                    e.MessageTypeTag = strStateChange[0];
                    e.Timestamp = DateTime.FromBinary(Convert.ToInt64(strStateChange[1]));
                    // Data fields are indexed from the end, so Data1 is always the first field
                    // after the header. For example, "Move,<ticks>,10,20" with withSN false has
                    // length 4, giving 2 data fields: Data1 "10", Data2 "20". With zero or more
                    // than five data fields, no Data property is set.
                    if (strStateChange.Length - 2 == 1)
                        e.Data1 = strStateChange[strStateChange.Length - 1];
                    else if (strStateChange.Length - 2 == 2)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 2];
                        e.Data2 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 2 == 3)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 3];
                        e.Data2 = strStateChange[strStateChange.Length - 2];
                        e.Data3 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 2 == 4)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 4];
                        e.Data2 = strStateChange[strStateChange.Length - 3];
                        e.Data3 = strStateChange[strStateChange.Length - 2];
                        e.Data4 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 2 == 5)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 5];
                        e.Data2 = strStateChange[strStateChange.Length - 4];
                        e.Data3 = strStateChange[strStateChange.Length - 3];
                        e.Data4 = strStateChange[strStateChange.Length - 2];
                        e.Data5 = strStateChange[strStateChange.Length - 1];
                    }
                }
                else
                {
                    e.MessageTypeTag = strStateChange[0];
                    e.Timestamp = DateTime.FromBinary(Convert.ToInt64(strStateChange[1]));
                    // If this parse fails, the tag and timestamp are already set and the event
                    // comes back without a sequence number or data.
                    e.SequenceNumber = int.Parse(strStateChange[2]);
                    if (strStateChange.Length - 3 == 1)
                        e.Data1 = strStateChange[strStateChange.Length - 1];
                    else if (strStateChange.Length - 3 == 2)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 2];
                        e.Data2 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 3 == 3)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 3];
                        e.Data2 = strStateChange[strStateChange.Length - 2];
                        e.Data3 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 3 == 4)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 4];
                        e.Data2 = strStateChange[strStateChange.Length - 3];
                        e.Data3 = strStateChange[strStateChange.Length - 2];
                        e.Data4 = strStateChange[strStateChange.Length - 1];
                    }
                    else if (strStateChange.Length - 3 == 5)
                    {
                        e.Data1 = strStateChange[strStateChange.Length - 5];
                        e.Data2 = strStateChange[strStateChange.Length - 4];
                        e.Data3 = strStateChange[strStateChange.Length - 3];
                        e.Data4 = strStateChange[strStateChange.Length - 2];
                        e.Data5 = strStateChange[strStateChange.Length - 1];
                    }
                }

            }
            catch (Exception )
            {
            }
            return e;
        }

    }
}
