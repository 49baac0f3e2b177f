using System;
using System.Net;
using System.Net.Sockets;

namespace DiscoFramework
{
    /// <summary>
    /// Arguments of a replayed event
    /// </summary>
    public class ReplayEventArgs : EventArgs
    {
        private string _msg;
        private string _senderName;
        private IPAddress _senderIP;
        private ApplicationEvent _appEvent;

        public ReplayEventArgs()
        {
            // ReceivedEvent starts as an empty ApplicationEvent rather than null, so handlers can
            // read it without a null check.
            ReceivedEvent = new ApplicationEvent();
        }

        /// <summary>
        /// The event being replayed
        /// </summary>
        public ApplicationEvent ReceivedEvent
        {
            get { return _appEvent; }
            set { _appEvent = value; }
        }
    }

    /// <summary>
    /// Arguments of a received command
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        private Command command;
        private ApplicationType appType;

        public Command Command
        {
            get { return command; }
            set { command = value; }
        }

        /// <summary>
        /// appType is not set here and stays at its default until the ApplicationType property is
        /// assigned.
        /// </summary>
        public CommandEventArgs(Command cmd)
        {
            command = cmd;
        }

        public ApplicationType ApplicationType
        {
            get { return appType; }
            set { appType = value; }
        }
    }

    /// <summary>
    /// Arguments carrying a connected client socket
    /// </summary>
    public class ServerEventArgs : EventArgs
    {
        private Socket socket;

        /// <summary>
        /// IP address of the remote end
        /// </summary>
        public IPAddress IP
        {
            // Throws if the socket is not connected, because RemoteEndPoint is then null, or if
            // its endpoint is not an IPEndPoint.
            get { return ((IPEndPoint)socket.RemoteEndPoint).Address; }
        }

        /// <summary>
        /// Port of the remote end
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)socket.RemoteEndPoint).Port; }
        }

        /// <summary>
        /// Holds the socket reference only; IP and Port are read from it on each access.
        /// </summary>
        public ServerEventArgs(Socket clientSocket)
        {
            socket = clientSocket;
        }
    }
}
