/*
 * Merges bursts of telepointer events queued for disconnected receivers into one event per time
 * window. Compact walks each queue once, moving telepointer events received within
 * AggrgationInterval seconds of the window's start into a batch. Each batch of two or more goes to
 * the subclass's Aggregate. The merged event takes its first member's sender, sequence number and
 * received time, and goes where that member stood.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{
    public abstract class TimeBasedAggregatingCompactor : Compactor
    {
        Semaphore semaphor = new Semaphore(1, 1);
        private float _intervalThreshold = 0;
        /// <summary>
        /// In seconds; at 0, any later received time opens a new window, so only events received at
        /// the same instant merge.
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
                    if (eventList.Value.Disconnected)
                    {
                        List<Event> newList = new List<Event>();
                        DateTime firstMessageTime = System.DateTime.Now;
                        List<Event> elists = eventList.Value.EventList;
                        if (elists.Count > 0)
                            firstMessageTime = elists[0].EventReceivedTime;
                        int currentIndex = 0;
                        int insertIndex = 0;
                        // The last step, one past the end, closes the last window.
                        for (; currentIndex <= elists.Count; )
                        {
                            bool atEnd = currentIndex == elists.Count;
                            Event element = atEnd ? null : elists[currentIndex];
                            TimeSpan tspan = atEnd ? TimeSpan.Zero : element.EventReceivedTime.Subtract(firstMessageTime);
                            // Example with interval 1: T1 at 0 s, X at 0.5 s, T2 at 0.8 s, T3 at 2
                            // s. T1 and T2 are pulled out, T3 closes the window, and K from T1 and
                            // T2 goes to index 0, giving [K, X, T3]; T3 then starts its own window
                            // and goes back alone.
                            if (atEnd || tspan.TotalSeconds > AggrgationInterval)
                            {
                                if (newList.Count > 1)
                                {
                                    Event tempEvent = Aggregate(newList);
                                    // Sender IP is read back by parsing stored text, so each
                                    // gathered event needs one set.
                                    tempEvent.SenderName = newList[0].SenderName;
                                    tempEvent.SenderIP = newList[0].SenderIP;
                                    tempEvent.SequenceNumber = newList[0].SequenceNumber;
                                    tempEvent.EventReceivedTime = newList[0].EventReceivedTime;

                                    elists.Insert(insertIndex, tempEvent);
                                    // Inserting at or before currentIndex shifts the current event
                                    // right, so the index follows it.
                                    currentIndex++;
                                }
                                else if (newList.Count == 1)
                                {
                                    // A lone event goes back to its place.
                                    elists.Insert(insertIndex, newList[0]);
                                    currentIndex++;
                                }
                                newList.Clear();
                                if (atEnd)
                                    break;
                                // The next window starts at this event, which is looked at again.
                                firstMessageTime = element.EventReceivedTime;
                            }
                            else if (element.Message.Contains("Telepointer") || element.Message.Contains("telepointer"))
                            {
                                // The batch's slot is where its first member stood, before any
                                // later removal.
                                if (newList.Count == 0)
                                    insertIndex = currentIndex;
                                newList.Add(element);
                                // The next event slides into currentIndex, so the index does not
                                // advance.
                                elists.RemoveAt(currentIndex);
                            }
                            else
                            {
                                currentIndex++;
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
