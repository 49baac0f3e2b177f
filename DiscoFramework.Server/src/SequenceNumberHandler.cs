/*
 * Signature for heartbeat handlers; EventQueue reads the sender name and received sequence number.
 */
namespace DiscoFramework
{
    public delegate void SequenceNumberHandler(object sender, SequenceNumberEventArgs e);
}
