namespace DiscoFramework
{
    /// <summary>
    /// This class stores the received events 
    /// </summary>
    public class ReconnectedEvent
    {
        /// <summary>
        /// Pairs a stored event with a replayed flag that starts false.
        /// </summary>
        ApplicationEvent _reconEvent;
        bool AlreadyReplayed = false;
    }
}
