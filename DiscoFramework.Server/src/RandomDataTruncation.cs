using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace DiscoFramework
{
    /// <summary>
    /// This is the class that implements the Random policy
    /// </summary>
    public class RandomDataTruncation : Compactor
    {
        EventQueue _evnts;
        //These are needed to lock the critical sections
        Semaphore semaphor = new Semaphore(1, 1);
        // One generator for all draws: generators made in quick succession share a time seed.
        Random random = new Random();
        /// <summary>
        /// Constructor to use when instantiating from dynamic works
        /// </summary>
        public RandomDataTruncation(int startTime, int endTime)
        {
            Events = EventQueue.Instance;
            Timeline = new TimeLine(startTime, endTime);
        }
        /// <summary>
        /// Overriden compact to house the definition of how the actual compacting is done. 
        /// </summary>
        public override void Compact()
        {
            try
            {
                semaphor.WaitOne();
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    int endIndex = -1, divideFactor = 4;
                    List<Event> listOfElements = eventList.Value.EventList;
                    // A queue too short for four slices is left as it is.
                    if (listOfElements.Count < divideFactor)
                        continue;
                    // The list is split into four equal slices, and one event is taken from each.
                    // With 20 events, each slice holds 5.
                    int indexRangeToSelectElementFrom = listOfElements.Count / divideFactor;
                    for (int i = 0; i < divideFactor; ++i)
                    {
                        // Random.Next excludes max, so for the first slice of 5 the index is drawn
                        // from 0 to 3.
                        int indexOfElementToRemove = RandomNumber(endIndex + 1, endIndex + indexRangeToSelectElementFrom);
                        // Each earlier removal has shifted this slice left by one.
                        listOfElements.RemoveAt(indexOfElementToRemove - i);
                        endIndex += indexRangeToSelectElementFrom;
                    }
                }
                semaphor.Release();
            }
            catch
            { semaphor.Release(); }
        }
        private int RandomNumber(int min, int max)
        {
            return random.Next(min, max);
        }
    }
}
