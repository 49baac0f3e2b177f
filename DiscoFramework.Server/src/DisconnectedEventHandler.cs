/*
 * Signature for disconnection handlers; EventQueue stamps the disconnection time from it.
 */
namespace DiscoFramework
{
    public delegate void DisconnectedEventHandler(object sender,ClientEventArgs e);
}
