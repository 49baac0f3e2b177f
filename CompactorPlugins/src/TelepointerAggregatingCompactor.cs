using System.Collections.Generic;
using DiscoFramework;

namespace CompactorPlugins
{
    /// <summary>
    /// Folds the telepointer events of each aggregation window into one event that holds the
    /// pointer's last position in that window.
    /// </summary>
    public class TelepointerAggregatingCompactor : TimeBasedAggregatingCompactor
    {
        public TelepointerAggregatingCompactor(int intervalSeconds, int startTime, int endTime)
        {
            this.Events = EventQueue.Instance;
            this.Timeline = new TimeLine(startTime, endTime);
            this.AggrgationInterval = intervalSeconds;
        }

        /// <summary>
        /// The base class stamps sender, sequence number and received time from the window's
        /// first event.
        /// </summary>
        public override Event Aggregate(List<Event> events)
        {
            Event aggregatedEvent = new Event();
            aggregatedEvent.Message = events[events.Count - 1].Message;
            return aggregatedEvent;
        }
    }
}
