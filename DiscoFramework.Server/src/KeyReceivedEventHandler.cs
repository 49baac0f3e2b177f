/*
 * Signature for incoming event messages, handled by EventQueue.On_EventReceived.
 */
namespace DiscoFramework
{
    public delegate void KeyReceivedEventHandler(object sender, EventReceivedArgs e);
}
