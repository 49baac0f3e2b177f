/*
 * Signature of EventQueue's KnockReconnectionManager event, carrying the client's name and IP.
 */
namespace DiscoFramework
{
    public delegate void ReconnectionManagerKnockingEventHandler(object sender, ReconnectionEventArgs e);
}
