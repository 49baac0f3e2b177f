using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{
    //This class is used to keep only the n latest elements for each receiver.
    public class AllButLatestDataTruncation : Compactor
    {
        EventQueue _evnts;
        public int ThresoldCount = 10;
         //These are needed to lock the critical sections
        Semaphore semaphor = new Semaphore(1, 1);
        /// <summary>
        /// Constructor to use when instantiating from dynamic works
        /// </summary>
        public AllButLatestDataTruncation()
        {
            Events = EventQueue.Instance;
        }
        /// <summary>
        /// Constructor to use when specifying a new ThresholdCount 
        /// </summary>
        /// <param name="Tcount">Count of the messages that must be kept after which they are truncated</param>
        /// <param name="startTime">Time after which compactor should be active</param>
        /// <param name="endTime">Time before which compactor is active</param>
        public AllButLatestDataTruncation(int Tcount, int startTime, int endTime)
        {
            Events = EventQueue.Instance;
            ThresoldCount = Tcount;
            Timeline = new TimeLine(startTime, endTime);
        }
        /// <summary>
        /// Keeps only the last ThresoldCount events for each receiver and drops the earlier ones.
        /// </summary>
        public override void Compact()
        {
            try
            {
                semaphor.WaitOne();
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    List<Event> listOfElements = eventList.Value.EventList;
                    // Lists at or under the threshold are left untouched. With 15 events and
                    // ThresoldCount 10, indexes 0 to 4 are removed.
                    if (listOfElements.Count > ThresoldCount)
                        listOfElements.RemoveRange(0, listOfElements.Count - ThresoldCount);
                }
                // Released on both paths so a failure does not block the next run.
                semaphor.Release();
            }
            catch
            { semaphor.Release(); }
        }
    }
}
