/*
 * Signature for client connection handlers, given ConnectionEventArgs with name and IP.
 */
namespace DiscoFramework
{
    public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);
}
