using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

using System.ComponentModel;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;



namespace DiscoFramework
{
    public class NetworkEndPoint
    {
        BackgroundWorker                _bwListener;
        BackgroundWorker                _disConnectionManager;
        TcpListener                     _listenerSocket;
        IPAddress                       _serverIP;
        int                             _serverPort;

        List<IPAddress>                 _disConnectedClients;
        List<string>                    _disConnectedClientNames;
        int                             _sequenceNumber;
        public event CommandReceivedEventHandler CommandReceived;
        public event DisconnectedEventHandler ClientDisconnected;
        public event ReplayEventHandler ReplayEvents;
        /// <summary>
        /// Server IP to create EndPoint
        /// </summary>
        /// 
        public IPAddress ServerIP
        {
            get{ return _serverIP;}
            set{ _serverIP = value; }
        }
        /// <summary>
        /// Server Port 
        /// </summary>
        public int ServerPort
        {
            get{return _serverPort;}
            set{_serverPort = value;}
        }
        /// <summary>
        /// Constructor. 1) Create End Point 2) Start Listening on the given endpoint
        /// </summary>
        /// <param name="serverIP"></param>
        /// <param name="serverPort"></param>
        public NetworkEndPoint (IPAddress serverIP, int serverPort)
        {
            ServerIP = serverIP;
            ServerPort = serverPort;
            _bwListener = new BackgroundWorker();
            _bwListener.WorkerSupportsCancellation = true;
            _bwListener.DoWork += new DoWorkEventHandler(StartToListen);
            _bwListener.RunWorkerAsync();
            _disConnectedClients = new List<IPAddress>();
            _disConnectedClientNames = new List<string>();
        }

        /// <summary>
        ///This method starts listening on the given EndPoint.
        ///First time it creates a TCP-IP Listener on the given IP address & Port.
        ///Listener is started i.e Listens for any incoming connection request..
        ///After receiving any connection request create a thread for each connection.
        /// </summary>
        private void StartToListen(object sender, DoWorkEventArgs e)
        {
            _listenerSocket = new TcpListener(ServerIP, ServerPort);
            _listenerSocket.Start();
            while (true)
            {
                TcpClient newClient = _listenerSocket.AcceptTcpClient();            // Accepts incoming client.
                CreateNewClientManager(newClient);                                  // After receiving create a thread to handle this client.
            }
        }
        
        /// <summary>
        /// This is to create ClientManager object which will deal with this client.
        /// Subscribe for CommandReceived event which occurs whenever any command arrived from this client.
        /// Before creation, CheckForAbnormalDC() will remove a previous manager with the same name.
        /// </summary>
        private void CreateNewClientManager(TcpClient socket)
        {
            ClientManager cm = new ClientManager(socket);
            cm.CommandReceived +=  new CommandReceivedEventHandler(On_CommandReceived);
            cm.ClientDisconnected += new DisconnectedEventHandler(On_ClientDisconnected);
            if (DISCOFramework.Instance.WithMessageStoring)
            {
                EventQueue.Instance.Subscribe(cm);              // Store management
            }
            CheckForAbnormalDC(cm);
            
            cm.ServerIP = this.ServerIP;
            ClientManagerList.Instance.getClientManagerList().Add(cm);
            UpdateConsole("Connected.",cm.IP, cm.Port);
            cm.StartReceiving();                                // Its login is handled only from here on.
        }

        public List<ClientManager> getClientManagerList()
        {
            return ClientManagerList.Instance.getClientManagerList();
        }
        
        /// <summary>
        /// Method to remove a disconnected client from the list of disconnected clients.
        /// </summary>
        /// <param name="ip"></param>
        public void RemoveDisconnectedClient(IPAddress ip)
        {
            int index = _disConnectedClients.IndexOf(ip);
            if (index != -1)
                _disConnectedClients.RemoveAt(index);
        }

        public void RemoveDisconnectedClient(string clientName)
        {
            int index = _disConnectedClientNames.IndexOf(clientName);
            if (index != -1)
                _disConnectedClientNames.RemoveAt(index);
        }

        /// <summary>
        /// After creating a ClientManager for any new client it checks list of disconnected clients
        /// if any client cum back.
        /// Returns true if found any DC for that particular client ip
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool IsReconnected(IPAddress ip)
        {
            foreach (IPAddress cip in _disConnectedClients)
            {
                if (cip.Equals(ip))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsReconnected(string clientNames)
        {
            foreach(string clientName in _disConnectedClientNames)
            {
                if(clientName==clientNames)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This method removes a manager still registered under the client's name,
        /// which is left over from an abnormal disconnection. A manager with no name yet
        /// matches no other.
        /// </summary>
        /// <param name="mngr"></param>
        private void CheckForAbnormalDC(ClientManager mngr)
        {
            if (mngr.ClientName != null && RemoveClientManager(mngr.ClientName))
                UpdateConsole("Disconnected.", mngr.ClientName);
        }


        private void On_ClientDisconnected(object sender, ClientEventArgs e)
        {
            // The manager keeps the address: a socket reset by its client can no longer tell it.
            if (RemoveClientManager(e.SenderName))
                UpdateConsole("Disconnected.", ((ClientManager)sender).IP, ((ClientManager)sender).Port);           // Adding into the list of disconnected clients
                                                                        // don't call these methods in remove, since remove
                                                                        // gets called by CheckForAbnormalDC too.
            _disConnectedClientNames.Add(e.SenderName);
            if (ClientDisconnected != null)
            {
                ClientDisconnected(sender, e);
            }
        }

        /// <summary>
        /// This is to clear the logged in client.
        /// </summary>
        /// <param name="clientName"></param>
        private bool RemoveClientManager(string clientName)
        {
            lock (this)
            {
                int index = IndexOfClient(clientName);
                if (index != -1)
                {
                    string RemoveClient = ClientManagerList.Instance.getClientManagerList()[index].ClientName;
                    //making client list structure to send to the remaining clients as part of protocol
                    Command cmd1 = new Command(CommandType.ClientLogOffInform, IPAddress.Broadcast);
                    cmd1.SenderName = RemoveClient;
                    cmd1.SenderIP = ClientManagerList.Instance.getClientManagerList()[index].IP;
                    BroadCastCommand(cmd1);
                    ClientManagerList.Instance.getClientManagerList().RemoveAt(index);
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// This method returns the index of the client in our list after we loggedin in this list..
        /// This method is mainly used when we want to check for names while login..
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private int IndexOfnewClient(IPAddress ip)
        {
            int i = -1;

            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                i++;
                if (cm.IP.Equals(ip) && (cm.AlreadyNameAssigned == false))
                    return i;
            }
            return -1;
        }

        private int IndexOfClient(IPAddress ip)
        {
         int i = -1;
         
            foreach(ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
               i++;
               if(cm.IP.Equals(ip))
                    return i;
            }            
            return -1;
        }
        
        /// <summary>
        /// To get the index of the client given the CLient Name!.
        /// </summary>
        /// <param name="clientName"></param>
        /// <returns></returns>
        private int IndexOfClient(string clientName)
        {
            int i = -1;

            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                i++;
                if (cm.ClientName == clientName)
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// Method to handle the Command which received from the client.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_CommandReceived(object sender, CommandEventArgs e)
        {
            ////// If its new login command, name assigning & sending name-list /////
            if (e.Command.CommandType == CommandType.ClientLoginInform)             ///     PROTOCOL PROCESSING 1
            {
                SetManagerName(e.Command.SenderIP, e.Command.MetaData);             // Name Setting Process.
                if (IsReconnected(e.Command.SenderName))
                {
                    foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
                    {
                        if (cm.ClientName == e.Command.SenderName)
                        {
                            cm.ReconnectedFlag = true;
                            break;
                        }
                    }
                    RemoveDisconnectedClient(e.Command.SenderName);
                }
            }
            if (e.Command.CommandType == CommandType.IsNameExists)                  //// Name Existance Processing //////
            {
                bool doExists = IsNameExists(e.Command.SenderIP, e.Command.MetaData);
                SendExistanceCommand(e.Command.SenderName, e.Command.SenderIP, doExists);
            }
            else if (e.Command.CommandType == CommandType.SendClientList)           /// If Client names list needed ///
            {
                SendClientListToNewClient(e.Command.SenderName, e.Command.SenderIP);
            }
            else
            {
                if (e.Command.CommandType == CommandType.HeartBeat)
                {
                    int index = IndexOfClient(e.Command.SenderName);
                    if (index != -1)
                    {
                        ClientManagerList.Instance.getClientManagerList()[index].ReceivedSequenceNumber = int.Parse(e.Command.MetaData);    // Only SN to update to list.
                    }
                }
                if (e.Command.CommandType == CommandType.ReconnectionMessageAck)
                {
                    int index = IndexOfClient(e.Command.SenderName);
                    if (index != -1)
                        ClientManagerList.Instance.getClientManagerList()[index].ReconnectionAck = false;
                }

                //broadcast message to all clients
                if (e.Command.Target.Equals(IPAddress.Broadcast))
                {
                    if (e.Command.CommandType == CommandType.Message)
                    {
                        if (ReplayEvents!=null)
                        {
                            ApplicationEvent receivedEvent = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(e.Command.MetaData, false);
                            ReplayEventArgs args = new ReplayEventArgs();
                            args.ReceivedEvent = receivedEvent;
                            args.ReceivedEvent.SenderIP = e.Command.SenderIP;
                            args.ReceivedEvent.SenderName = e.Command.SenderName;
                            args.ReceivedEvent.Timestamp = e.Command.TimeStamp;
                            ReplayEvents(this,args);
                        }
                        
                    }
                    
                    BroadCastCommand(e.Command);
                }
                if (CommandReceived != null)
                    CommandReceived(this, e);
            }
        }

        /// <summary>
        /// To send a command to a particular client given its IP. 
        /// Sanatizing incoming client's name for names already exists.
        /// </summary>
        /// <param name="targetIP"></param>
        /// <param name="isExists"></param>
        private void SendExistanceCommand(IPAddress targetIP, bool isExists)
        {
            Command cmd = new Command(CommandType.IsNameExists, targetIP, isExists.ToString());
            cmd.SenderIP = ServerIP;
            cmd.SenderName = "Server";
            SendCommandToTarget(cmd);
        }
        private void SendExistanceCommand(string targetName, IPAddress targetIP, bool isExists)
        {
            Command cmd = new Command(CommandType.IsNameExists, targetIP, isExists.ToString());
            cmd.SenderIP = ServerIP;
            cmd.SenderName = "Server";
            SendCommandToTarget(targetName, cmd);
        }

        /// <summary>
        /// When server receives login command, it will send other client names to new client.
        /// </summary>
        /// <param name="newClientName"></param>
        /// <param name="newClientIP"></param>
        private void SendClientListToNewClient(string newClientName, IPAddress newClientIP)
        {
            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                if (cm.Connected && cm.ClientName != newClientName)
                {
                    Command newcmd = new Command(CommandType.SendClientList, newClientIP);
                    newcmd.MetaData = cm.IP.ToString() + ":" + cm.ClientName;
                    newcmd.SenderIP = this.ServerIP;
                    newcmd.SenderName = "Server";
                    
                    SendCommandToTarget(newClientName, newcmd);
                }
            }
        }

        /// <summary>
        /// To send the command to a target client.
        /// </summary>
        /// <param name="TargetName"></param>
        /// <param name="cmd"></param>
        private void SendCommandToTarget(string TargetName, Command cmd)
        {
            foreach (ClientManager c in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                if (c.Connected && c.ClientName == TargetName)
                {
                    c.SendCommand(cmd);
                    break;
                }
            }
        }
        
        /// <summary>
        /// This method is used to set the client name after the client-name is incoming.
        /// </summary>
        /// <param name="remoteClientIP"></param>
        /// <param name="nameString"></param>
        private string SetManagerName(IPAddress remoteClientIP, string nameString)
        {
            int index = IndexOfnewClient(remoteClientIP);
            if (index != -1)                                        // It should be in the list.
            {
                string clientname = nameString.Split(':')[1];
                ClientManagerList.Instance.getClientManagerList()[index].ClientName = clientname;
                ClientManagerList.Instance.getClientManagerList()[index].AlreadyNameAssigned = true;
                return clientname;
            }
            return "";
        }

        /// <summary>
        /// This will find whether a name already exists or not.
        /// </summary>
        /// <param name="remoteClientIP"></param>
        /// <param name="nameToFind"></param>
        /// <returns></returns>
        private bool IsNameExists(IPAddress remoteClientIP ,string nameToFind)     
        {
            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                if (cm.ClientName == nameToFind && !cm.IP.Equals(remoteClientIP))    // It should be another client.                                                                              
                {
                        return true;                                                    // Name already exists.
                }
            }
            return false;                                                               // Can register new client
        }

        public void SendCommand(Command cmd)
        {
            BroadCastCommand(cmd);
        }
        
        
        /// <summary>
        /// This mehtod is to broadcast commands to all clients
        /// except the sender.
        /// </summary>
        /// <param name="cmd"></param>
        private void BroadCastCommand(Command cmd)
        {
            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                if (cmd.SenderName != cm.ClientName)
                {
                    cm.SendCommand(cmd);
                }
            }
        }

        /// <summary>
        /// This is to send the command to all clients..
        /// </summary>
        /// <param name="cmd"></param>
        private void SendCommandToTarget(Command cmd)
        {
            cmd.TimeStamp = DateTime.Now;
            foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                cm.SendCommand(cmd);
            }
            
        }

        /// <summary>
        /// Function to update status on the console
        /// </summary>
        /// <param name="status"></param>
        /// <param name="IP"></param>
        /// <param name="port"></param>
        private void UpdateConsole(string status, IPAddress IP, int port)
        {
            Console.WriteLine("Client {0}{1}{2} has been {3} ( {4}|{5} )", IP.ToString(), ":", port.ToString(), status, System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToLongTimeString());
        }

        private void UpdateConsole(string status, string Clientname)
        {
            Console.WriteLine("Client {0} has been {2} ( {3}|{4} )", Clientname,":", status, System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToLongTimeString());
        }
        
        public void DisconnectServer()
        {
            if (ClientManagerList.Instance.getClientManagerList() != null)
            {
                foreach (ClientManager cm in ClientManagerList.Instance.getClientManagerList().ToArray())
                {
                    cm.Disconnect();
                }
                _bwListener.CancelAsync();
                _bwListener.Dispose();
                _listenerSocket.Stop();
                GC.Collect();
            }
        }
    }
}
