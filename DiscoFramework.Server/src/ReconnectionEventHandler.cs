/*
 * Signature for reconnection handlers, given the client's name and IP in ClientEventArgs.
 */
namespace DiscoFramework
{
    public delegate void ReconnectionEventHandler(object sender, ClientEventArgs e);
}
