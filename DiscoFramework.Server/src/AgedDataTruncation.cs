using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace DiscoFramework
{
    /// <summary>
    /// The class implementing the aged truncation policy
    /// </summary>
    public class AgedDataTruncation : Compactor
    {
        EventQueue _evnts;
        public int ThresoldTime;
        string MessageType;
        //These are needed to lock the critical sections
        Semaphore semaphor = new Semaphore(1, 1);
        /// <summary>
        /// Constructor used when instantiating from dynamic compactor
        /// </summary>
        public AgedDataTruncation()
        {
            Events = EventQueue.Instance;
            // ThresoldTime is in seconds, and this default keeps events for 20 seconds.
            ThresoldTime = 20;
        }
        /// <summary>
        /// Constructor to use when specifying start and end times along with thresholdTime. 
        /// </summary>
        /// <param name="startTime">Time(in ms)after which compactor should be active</param>
        /// <param name="endTime">Time(in ms) before which compactor is active</param>
        public AgedDataTruncation(int startTime, int endTime)
        {
            Events = EventQueue.Instance;
            ThresoldTime = 20;
            Timeline = new TimeLine(startTime, endTime);
        }
        /// <summary>
        /// Constructor to use when specifying start and end times along with a new ThresholdTime. 
        /// </summary>
        /// <param name="thresholdTime">Time in seconds that messages are kept after which they are to be truncated</param>
        /// <param name="startTime">Time(in ms)after which compactor should be active</param>
        /// <param name="endTime">Time(in ms) before which compactor is active</param>
        public AgedDataTruncation(int thresholdTime, int startTime, int endTime)
        {
            this.ThresoldTime = thresholdTime;
            Events = EventQueue.Instance;
            Timeline = new TimeLine(startTime, endTime);
        }
        /// <summary>
        /// Constructor to use when instantiating from dynamic works set only for certain type of messages. 
        /// </summary>
        /// <param name="thresholdTime">Time in seconds that messages are kept after which they are to be truncated</param>
        /// <param name="startTime">Time(in ms)after which compactor should be active</param>
        /// <param name="endTime">Time(in ms) before which compactor is active</param>
        public AgedDataTruncation(int thresholdTime, string messageType, int startTime, int endTime)
        {
            this.ThresoldTime = thresholdTime;
            Events = EventQueue.Instance;
            Timeline = new TimeLine(startTime, endTime);
            MessageType = messageType;
        }
        /// <summary>
        /// Overriden compact to house the definition of how the actual compacting is done. 
        /// </summary>
        public override void Compact()
        {
            // The semaphore is released on the normal path and in the catch, so an exception
            // thrown mid-scan still lets the next Compact run.
            try
            {
                semaphor.WaitOne();
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    //It is true that we loop through and find the final list
                    //after we have removed the events its sort of the over kill but
                    //its done to separate the search from remove operations
                    List<Event> listOfElements = eventList.Value.EventList;
                    //now add only those events which match the criteria
                    List<Event> matchingOnlyEvents = new List<Event>();
                    for (int i = 0; i < eventList.Value.EventList.Count; ++i)
                    {
                        if (i < eventList.Value.EventList.Count)
                        {
                            // A null MessageType matches every event; otherwise the match is a
                            // case-sensitive substring test on the message text.
                            if (MessageType == null || eventList.Value.EventList[i].Message.Contains(MessageType))
                                matchingOnlyEvents.Add(eventList.Value.EventList[i]);
                        }
                    }
                    // Removal stops at the first matching event not yet older than ThresoldTime,
                    // so this assumes matching events sit oldest-first in the list.
                    for (int i = 0; i < matchingOnlyEvents.Count; ++i)
                    {
                        // With ThresoldTime 20, an event received 25 seconds ago is removed and
                        // one received 15 seconds ago ends the pass.
                        TimeSpan delta = DateTime.Now.Subtract(matchingOnlyEvents[i].EventReceivedTime);
                        if (delta.TotalSeconds > ThresoldTime)
                        {
                            listOfElements.Remove(matchingOnlyEvents[i]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                semaphor.Release();
            }
            catch (Exception)
            { semaphor.Release(); }
        }
    }
}
