using System;
using System.Windows.Forms;


namespace DiscoFramework
{
    /// <summary>
    /// Kinds of shared application.
    /// </summary>
    public enum ApplicationType
    {
        Chat,
        Telepointer,
        Game
    }

    #region EventHandler classes
    /// <summary>
    /// These connection-state handlers take plain EventArgs. Only ServerDisconnected carries
    /// ServerEventArgs.
    /// </summary>
    public delegate void ConnectingSuccessedEventHandler(object sender, EventArgs e);
    public delegate void ConnectingFailedEventHandler(object sender, EventArgs e);
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);
    public delegate void ServerDisconnectedEventHandler(object sender, ServerEventArgs e);
    public delegate void NetworkAlivedEventHandler(object sender, EventArgs e);
    public delegate void NetworkDeadEventHandler(object sender, EventArgs e);

    //handlers, used for the reconnection process
    public delegate void ReconnectEventHandler (object sender, CommandEventArgs e);
    /// <summary>
    /// Like ReconnectEventHandler, this passes the command in CommandEventArgs. ReconnectionManager
    /// splits Command.MetaData on '&amp;'.
    /// </summary>
    public delegate void ReconCommandReceivedEventHandler (object sender, CommandEventArgs e);
    #endregion
}
