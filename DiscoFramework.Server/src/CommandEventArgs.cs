using System;
using System.Net.Sockets;

namespace DiscoFramework
{
    /// <summary>
    /// This class is used to carry the command the dispatchers send to the server
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        private Command command;

        /// <summary>
        /// Property to get the actual command which indicates what operation to be performed on the specific node
        /// </summary>
        public Command Command
        {
            get { return command; }
        }

        /// <summary>
        /// Constructor to construct a CommandEventArgs class which takes the command
        /// </summary>
        /// <param name="cmd">Dispatchers command</param>
        public CommandEventArgs(Command cmd)
        {
            command = cmd;
        }
    }
}
