using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace DiscoFramework
{
    /// <summary>
    /// The server's end of one client connection: reads the client's commands on a background
    /// worker and raises them, and sends commands to the client.
    /// </summary>
    public class ClientManager
    {
        private TcpClient _socket;
        private NetworkStream _networkStream;
        private BackgroundWorker _bwReceiver;
        private object _sendLock = new object();
        private IPAddress _ip;
        private int _port;
        private IPAddress _serverIP;
        private string _clientName;
        private bool _alreadyNameAssigned;
        private bool _reconnectedFlag;
        private int _receivedSequenceNumber;
        private bool _reconnectionAck;
        private string _reconnectionMessage;
        private bool _connected;

        public event CommandReceivedEventHandler CommandReceived;
        public event DisconnectedEventHandler ClientDisconnected;
        public event KeyReceivedEventHandler KeyReceived;
        public event ReconnectionEventHandler ClientReconnected;
        public event ConnectionEventHandler ClientConnected;
        public event SequenceNumberHandler HearBeatReceived;

        /// <summary>
        /// Takes an accepted client. Nothing is read until StartReceiving is called.
        /// </summary>
        public ClientManager(TcpClient socket)
        {
            _socket = socket;
            _networkStream = socket.GetStream();
            IPEndPoint remote = (IPEndPoint)socket.Client.RemoteEndPoint;
            _ip = remote.Address;
            _port = remote.Port;
            Connected = true;
            _bwReceiver = new BackgroundWorker();
            _bwReceiver.DoWork += new DoWorkEventHandler(StartReceive);
        }

        public IPAddress IP
        {
            get { return _ip; }
        }

        public int Port
        {
            get { return _port; }
        }

        public IPAddress ServerIP
        {
            get { return _serverIP; }
            set { _serverIP = value; }
        }

        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }

        public bool AlreadyNameAssigned
        {
            get { return _alreadyNameAssigned; }
            set { _alreadyNameAssigned = value; }
        }

        /// <summary>
        /// Set by the NetworkEndPoint when the name that logs in here had left before.
        /// </summary>
        public bool ReconnectedFlag
        {
            get { return _reconnectedFlag; }
            set { _reconnectedFlag = value; }
        }

        /// <summary>
        /// The number of messages this client has sent, counted here and reset from its heartbeats.
        /// </summary>
        public int ReceivedSequenceNumber
        {
            get { return _receivedSequenceNumber; }
            set { _receivedSequenceNumber = value; }
        }

        /// <summary>
        /// True while a reconnection message waits for the client's acknowledgement.
        /// </summary>
        public bool ReconnectionAck
        {
            get { return _reconnectionAck; }
            set { _reconnectionAck = value; }
        }

        public string ReconnectionMessage
        {
            get { return _reconnectionMessage; }
            set { _reconnectionMessage = value; }
        }

        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }

        public void StartReceiving()
        {
            _bwReceiver.RunWorkerAsync();
        }

        /// <summary>
        /// Reads commands until the client goes away, then reports the disconnection while the
        /// socket can still tell its address, and closes it.
        /// </summary>
        private void StartReceive(object sender, DoWorkEventArgs e)
        {
            Command cmd;
            while ((cmd = Command.ReadFrom(_networkStream)) != null)
            {
                try
                {
                    OnCommandReceived(cmd);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Command {0} from {1} failed: {2}", cmd.CommandType, ClientName, ex.Message);
                }
            }
            Connected = false;
            if (ClientDisconnected != null)
            {
                ClientEventArgs args = new ClientEventArgs(_socket);
                args.SenderName = ClientName;
                args.DisconnectionTime = DateTime.Now;
                ClientDisconnected(this, args);
            }
            _socket.Close();
        }

        private void OnCommandReceived(Command cmd)
        {
            if (CommandReceived != null)
                CommandReceived(this, new CommandEventArgs(cmd));

            if (cmd.CommandType == CommandType.Message)
            {
                ReceivedSequenceNumber++;
                if (KeyReceived != null)
                {
                    EventReceivedArgs args = new EventReceivedArgs(cmd.MetaData);
                    args.SenderName = cmd.SenderName;
                    args.SenderIP = cmd.SenderIP;
                    args.SequenceNumber = ReceivedSequenceNumber;
                    KeyReceived(this, args);
                }
            }
            else if (cmd.CommandType == CommandType.HeartBeat && HearBeatReceived != null)
            {
                SequenceNumberEventArgs args = new SequenceNumberEventArgs();
                args.SenderName = cmd.SenderName;
                args.SenderIP = cmd.SenderIP;
                args.ReceivedSequenceNumber = int.Parse(cmd.MetaData);
                HearBeatReceived(this, args);
            }
            else if (cmd.CommandType == CommandType.ClientLoginInform)
            {
                // CommandReceived has named this manager by now and flagged a returning name.
                if (ClientConnected != null)
                {
                    ConnectionEventArgs args = new ConnectionEventArgs();
                    args.SenderName = ClientName;
                    args.SenderIP = IP;
                    ClientConnected(this, args);
                }
                if (ReconnectedFlag && ClientReconnected != null)
                {
                    ClientEventArgs args = new ClientEventArgs(_socket);
                    args.SenderName = ClientName;
                    ClientReconnected(this, args);
                }
            }
        }

        /// <summary>
        /// Sends one command; safe from several threads, and harmless once the client is gone.
        /// </summary>
        public void SendCommand(Command cmd)
        {
            lock (_sendLock)
            {
                try
                {
                    cmd.WriteTo(_networkStream);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shuts the connection down; the receiving worker then reports the disconnection and
        /// closes the socket.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _socket.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
        }
    }
}
