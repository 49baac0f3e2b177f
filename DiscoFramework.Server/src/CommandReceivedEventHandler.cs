/*
 * Signature for handlers notified of a received command, with CommandEventArgs.
 */
namespace DiscoFramework
{
    public delegate void CommandReceivedEventHandler(object sender, CommandEventArgs e);
}
