/*
 * Holds the client's single TCP connection to the server and moves commands over it in both
 * directions. setServerEndpoint stores where to connect. ConnectToServer opens the socket, starts
 * a background receive loop and sends a login. SendCommand writes outgoing commands under
 * _sendLock, which also guards changes to _client against the receive loop. Each received command
 * is raised through CommandReceived, and Message commands become ApplicationEvents. Ordinary ones
 * go to EventQueue.AddEvent, while a reconnection summary is split into its missed events,
 * appended to the stored-events list that the replayer drains, acknowledged to the server, and
 * announced through the reconnect events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;


namespace DiscoFramework
{
    public enum ApplicationType
    {
        Chat,
        Telepointer,
        Game
    }

    #region EventHandler classes
    public delegate void ConnectingSuccessedEventHandler(object sender, EventArgs e);
    public delegate void ConnectingFailedEventHandler(object sender, EventArgs e);
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);
    public delegate void ServerDisconnectedEventHandler(object sender, ServerEventArgs e);
    public delegate void NetworkAlivedEventHandler(object sender, EventArgs e);
    public delegate void NetworkDeadEventHandler(object sender, EventArgs e);

    //handlers, used for the reconnection process
    public delegate void ReconnectEventHandler (object sender, CommandEventArgs e);
    public delegate void ReconCommandReceivedEventHandler (object sender, CommandEventArgs e);
    #endregion
    /// <summary>
    /// The client's connection to the server, one per process. It connects when asked to, logs in
    /// under NetworkName, and puts every message it receives into the EventQueue.
    /// </summary>
    public class NetworkEndPoint
    {
        private static NetworkEndPoint instance;
        /// <summary>
        /// Null whenever there is no live connection. Connected tests only this, and both
        /// Disconnect and the end of the receive loop clear it.
        /// </summary>
        private TcpClient _client;
        /// <summary>
        /// Serialises every write to the stream and every change of _client.
        /// </summary>
        private object _sendLock = new object();
        private IPAddress _serverIP;
        private int _serverPort;
        /// <summary>
        /// The local address recorded at connect time. Disconnect leaves it in place.
        /// </summary>
        private IPAddress _ip;
        private string _networkName;

        public event CommandReceivedEventHandler CommandReceived;
        public event ConnectingSuccessedEventHandler ConnectingSuccessed;
        public event ConnectingFailedEventHandler ConnectingFailed;
        public event ReconnectEventHandler ClientReconnected;
        public event ReconnectEventHandler ReconnectEvent;

        public static NetworkEndPoint Instance
        {
            get
            {
                if (instance == null)
                    instance = new NetworkEndPoint();
                return instance;
            }
        }

        /// <summary>
        /// Keeps the server's address and the name to log in with; it does not connect.
        /// </summary>
        public void setServerEndpoint(IPAddress serverIP, int serverPort, string networkName)
        {
            ServerIP = serverIP;
            _serverPort = serverPort;
            NetworkName = networkName;
        }

        public IPAddress ServerIP
        {
            get { return _serverIP; }
            set { _serverIP = value; }
        }

        /// <summary>
        /// The local address of the connection, which the server matches against the login.
        /// </summary>
        public IPAddress IP
        {
            get { return _ip; }
        }

        public string NetworkName
        {
            get { return _networkName; }
            set { _networkName = value; }
        }

        /// <summary>
        /// True from a successful connect until Disconnect runs or the receive loop ends. It does
        /// not probe the socket.
        /// </summary>
        public bool Connected
        {
            get { return _client != null; }
        }

        /// <summary>
        /// Closes an open connection, connects, logs in as "IP:NetworkName" and raises
        /// ConnectingSuccessed; ConnectingFailed where the server can't be reached.
        /// </summary>
        public void ConnectToServer()
        {
            // Any earlier connection is closed first. Its receive loop clears _client only while
            // _client still refers to that loop's own client, so an older loop ending later cannot
            // null the new connection.
            Disconnect();
            // The socket is created for the server address's family. ServerIP must already be set
            // through setServerEndpoint, or reading AddressFamily throws.
            TcpClient client = new TcpClient(ServerIP.AddressFamily);
            try
            {
                // Only a SocketException counts as a failed connect: the new client is closed,
                // ConnectingFailed is raised and no receive loop starts.
                client.Connect(ServerIP, _serverPort);
            }
            catch (SocketException)
            {
                client.Close();
                if (ConnectingFailed != null)
                    ConnectingFailed(this, EventArgs.Empty);
                return;
            }
            lock (_sendLock)
            {
                // The local address is stored before the login, so the login text and each
                // SenderIP carry it.
                _ip = ((IPEndPoint)client.Client.LocalEndPoint).Address;
                _client = client;
            }
            // The client is passed as the worker's argument, which ties the loop to this socket
            // rather than to whatever _client later holds.
            BackgroundWorker receiver = new BackgroundWorker();
            receiver.DoWork += new DoWorkEventHandler(Receive);
            receiver.RunWorkerAsync(client);
            // The receive loop is already running when this is sent, so a reply can be read. The
            // login's metadata is the local address, a colon and NetworkName, addressed to
            // IPAddress.Broadcast.
            SendCommand(new Command(CommandType.ClientLoginInform, IPAddress.Broadcast, IP + ":" + NetworkName));
            if (ConnectingSuccessed != null)
                ConnectingSuccessed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns at once when already disconnected, so it can be called repeatedly.
        /// </summary>
        public void Disconnect()
        {
            lock (_sendLock)
            {
                if (_client == null)
                    return;
                _client.Close();
                _client = null;
            }
        }

        /// <summary>
        /// Stamps the command with this client's name and address and sends it; while
        /// disconnected it sends nothing.
        /// </summary>
        public void SendCommand(Command cmd)
        {
            // The sender fields are overwritten on every command. That includes commands sent
            // while disconnected, which are then dropped without an error.
            cmd.SenderName = NetworkName;
            cmd.SenderIP = IP;
            lock (_sendLock)
            {
                if (_client == null)
                    return;
                // Write failures are swallowed, and _client stays set after one. Only Disconnect
                // or the end of the receive loop clears it.
                try
                {
                    cmd.WriteTo(_client.GetStream());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread until Command.ReadFrom returns null, so
        /// CommandReceived, ClientReconnected and ReconnectEvent handlers run on that thread. A
        /// handler exception is swallowed for that command, and the loop goes on.
        /// </summary>
        private void Receive(object sender, DoWorkEventArgs e)
        {
            TcpClient client = (TcpClient)e.Argument;
            NetworkStream stream = client.GetStream();
            Command cmd;
            while ((cmd = Command.ReadFrom(stream)) != null)
            {
                try
                {
                    OnCommandReceived(cmd);
                }
                catch (Exception)
                {
                }
            }
            // Clears _client only if no newer connection has replaced it.
            lock (_sendLock)
            {
                if (_client == client)
                    _client = null;
            }
            client.Close();
        }

        /// <summary>
        /// Every command goes to CommandReceived first, and only CommandType.Message continues into
        /// the event queue. A '^' anywhere in the metadata marks the server's reconnection summary.
        /// </summary>
        private void OnCommandReceived(Command cmd)
        {
            if (CommandReceived != null)
                CommandReceived(this, new CommandEventArgs(cmd));
            if (cmd.CommandType != CommandType.Message)
                return;
            if (!cmd.MetaData.Contains("^"))
            {
                ApplicationEvent ev = ToApplicationEvent(cmd.MetaData);
                ev.SenderName = cmd.SenderName;
                ev.SenderIP = cmd.SenderIP;
                EventQueue.Instance.AddEvent(ev);
                return;
            }
            // The server's reconnection message: "SN^seconds#sender&meta|sender&meta|...".
            List<ApplicationEvent> missedEvents = new List<ApplicationEvent>();
            // Everything after the first '#' is split on '|', and each "sender&meta" piece becomes
            // one event. For example, "SN^5#a&x|b&y" gives an event from "x" sent by "a" and one
            // from "y" sent by "b". Pieces without '&' are skipped. With no '#', IndexOf gives -1,
            // so the whole metadata is split.
            foreach (string piece in cmd.MetaData.Substring(cmd.MetaData.IndexOf('#') + 1).Split('|'))
            {
                int separator = piece.IndexOf('&');
                if (separator < 0)
                    continue;
                ApplicationEvent ev = ToApplicationEvent(piece.Substring(separator + 1));
                ev.SenderName = piece.Substring(0, separator);
                missedEvents.Add(ev);
            }
            // Locks the same list object that the replayers lock when copying and removing, so the
            // missed events go in as one block.
            lock (EventQueue.Instance.getStoredEvents())
                EventQueue.Instance.getStoredEvents().AddRange(missedEvents);
            // The acknowledgement goes to the server only after the missed events are queued.
            SendCommand(new Command(CommandType.ReconnectionMessageAck, ServerIP));
            if (ClientReconnected != null)
                ClientReconnected(this, new CommandEventArgs(cmd));
            if (ReconnectEvent != null)
                ReconnectEvent(this, new CommandEventArgs(cmd));
        }

        /// <summary>
        /// Message always holds the raw metadata, whether parsing succeeded or fell back to an
        /// empty event, and EventReceivedTime is the local time at this call.
        /// </summary>
        private ApplicationEvent ToApplicationEvent(string metaData)
        {
            ApplicationEvent ev;
            try
            {
                ev = DISCOFramework.Instance.FormingDiscoEventFromMetaData(metaData, false);
            }
            catch (Exception)
            {
                // A server summary such as "HeatMap:..." is no comma record: it keeps its message alone.
                ev = new ApplicationEvent();
            }
            ev.Message = metaData;
            ev.EventReceivedTime = DateTime.Now;
            return ev;
        }
    }
}
