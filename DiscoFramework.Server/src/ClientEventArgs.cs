using System;
using System.Net.Sockets;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// This class implements the EventArgs and used to transport the eventargs. This class is used to carry the arguments to the events raised when clients join or leave
    /// </summary>
    public class ClientEventArgs : EventArgs
    {
        private TcpClient socket;
        private DateTime _disconnectionTime;
        private string senderName;
        public IPAddress IP
        {
            // Read from the socket's live remote endpoint each time, so this fails if the socket
            // is closed or was never connected.
            get
            {
                return ((IPEndPoint)socket.Client.RemoteEndPoint).Address;
            }
        }
        /// <summary>
        /// Property to get the port of the client joining
        /// </summary>
        public int Port
        {
            get
            {
                return ((IPEndPoint)socket.Client.RemoteEndPoint).Port;
            }
        }

        /// <summary>
        /// set /get Property to get the sender name of client joining
        /// </summary>
        public string SenderName
        {
            get
            {
                return senderName;
            }
            set
            {
                senderName = value;
            }
        }
        /// <summary>
        /// Constructor that takes the client network socket as its argment
        /// </summary>
        /// <param name="NetworkEndPointSocket">The client network socket</param>
        public ClientEventArgs(TcpClient NetworkEndPointSocket)
        {
            // The socket is kept, not copied, and IP and Port read from it on every call.
            socket = NetworkEndPointSocket;
        }

        /// <summary>
        /// Property to set/get the disconnected time of client disconnect
        /// </summary>
        public DateTime DisconnectionTime
        {
            get
            {
                return _disconnectionTime;
            }
            set
            {
                _disconnectionTime = value;
            }
        }

    }
}
