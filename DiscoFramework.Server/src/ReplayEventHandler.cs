/*
 * Signature for handlers that take a sender object and ReplayEventArgs.
 */
namespace DiscoFramework
{
    public delegate void ReplayEventHandler(object sender, ReplayEventArgs e);
}
