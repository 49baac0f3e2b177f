using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{
    /// <summary>
    /// For disconnected receivers, merges telepointer events received within AggrgationInterval
    /// seconds of a window's first event into one event, using Aggregate.
    /// </summary>
    public abstract class TimeBasedAggregatingCompactor : Compactor
    {
        Semaphore semaphor = new Semaphore(1, 1);
        private float _intervalThreshold = 0;
        /// <summary>
        /// The interval is in seconds and defaults to 0, so only events with the same received time
        /// fall into one window.
        /// </summary>
        public float AggrgationInterval { get { return _intervalThreshold; } set { _intervalThreshold = value; } }


        public abstract Event Aggregate(List<Event> events);
        public override void Compact()
        {
            semaphor.WaitOne();
            try
            {
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    // --- 001 Add in the [if clause] to handle the user that has left.
                    if (eventList.Value.Disconnected)
                    {
                        List<Event> newList = new List<Event>();
                        DateTime firstMessageTime = System.DateTime.Now;
                        List<Event> elists = eventList.Value.EventList;
                        List<Event> tempList = new List<Event>();
                        foreach (Event element in elists)
                        {
                            tempList.Add(element);
                        }
                        if (elists.Count > 0)
                            firstMessageTime = elists[0].EventReceivedTime;
                        int sizeOfetime = elists.Count;
                        int currentIndex = 0;
                        int insertIndex = 0;
                        bool rememberInsertPoint = true;
                        for (; currentIndex < sizeOfetime; )
                        {
                            Event element = tempList[currentIndex];
                            TimeSpan tspan = element.EventReceivedTime.Subtract(firstMessageTime);
                            if (tspan.TotalSeconds <= AggrgationInterval && (element.Message.Contains("Telepointer") || element.Message.Contains("telepointer")))
                            {
                                if (rememberInsertPoint)
                                {
                                    insertIndex = currentIndex;
                                    rememberInsertPoint = false;
                                }
                                newList.Add(element);
                                tempList.Remove(element);
                                elists.Remove(element);
                                currentIndex++;
                            }
                            else
                            {
                                currentIndex++;
                            }
                            if (tspan.TotalSeconds > AggrgationInterval && newList.Count > 1)
                            {
                                Event tempEvent = Aggregate(newList);
                                // The merged event takes the sender, sequence number and received
                                // time of the first event in its window.
                                tempEvent.SenderName = newList[0].SenderName;
                                tempEvent.SenderIP = newList[0].SenderIP;
                                tempEvent.SequenceNumber = newList[0].SequenceNumber;
                                tempEvent.EventReceivedTime = newList[0].EventReceivedTime;

                                // The index is rewound by the window size, because those events
                                // were already removed from tempList.
                                currentIndex -= newList.Count;
                                firstMessageTime = tempList[currentIndex].EventReceivedTime;
                                rememberInsertPoint = true;
                                // The merged event goes where the first event of its window was.
                                elists.Insert(insertIndex, tempEvent);
                                newList.Clear();
                                sizeOfetime = tempList.Count;
                            }
                            else if (tspan.TotalSeconds > AggrgationInterval && newList.Count == 1)
                            {
                                rememberInsertPoint = false;
                                newList.Clear();
                                firstMessageTime = tempList[currentIndex].EventReceivedTime;
                            }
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
