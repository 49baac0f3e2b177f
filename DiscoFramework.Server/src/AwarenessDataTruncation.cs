/*
 * Two compactors that thin out awareness events queued for disconnected receivers.
 * AwarenessDataTruncation.Compact drops every event whose message contains "Awareness" or
 * "awareness". ChunkingCompactor.Compact gathers those events and, at each event holding a
 * carriage return, asks the subclass's Chunk to merge them into one event appended to the queue.
 * Both walk Events.GetStoredEvents under a per-instance semaphore, and any exception ends the pass
 * over the remaining receivers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{
    public class AwarenessDataTruncation : Compactor
    {
        EventQueue _evnts;
        //These are needed to lock the critical sections
        Semaphore semaphor = new Semaphore(1, 1);
        public AwarenessDataTruncation(int startTime, int endTime)
        {
            Events = EventQueue.Instance;
            Timeline = new TimeLine(startTime, endTime);
        }
        public override void Compact()
        {
            try
            {
                semaphor.WaitOne();
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    if (eventList.Value.Disconnected)
                    {
                        List<Event> elists = eventList.Value.EventList;
                        List<Event> newList = new List<Event>();
                        // Matches are gathered first and removed after the loop, because changing
                        // a List during foreach makes its enumerator throw.
                        foreach (Event element in elists)
                        {
                            if (element.Message.Contains("Awareness") || element.Message.Contains("awareness"))
                            {
                                //remove them
                                newList.Add(element);
                            }
                        }
                        foreach (Event element in newList)
                        {
                            elists.Remove(element);
                        }
                    }
                }
                semaphor.Release();
            }
            catch (Exception)
            { semaphor.Release(); }
        }
    }

    public abstract class ChunkingCompactor : Compactor
    {
        private Semaphore semaphor = new Semaphore(1, 1);
        
        /// <summary>
        /// Must return an event; a Message of "Not possible" rejects the batch.
        /// </summary>
        public abstract Event Chunk(List<Event> events);

        public override void Compact()
        {
            semaphor.WaitOne();            
            try
            {
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    // The receiver keyed "latecomer" keeps its events unchanged.
                    if (eventList.Value.Disconnected && eventList.Key != "latecomer")
                    {
                        List<Event> newList = new List<Event>();
                        List<Event> elists = eventList.Value.EventList;
                        // Iterating this copy lets events be removed from the real queue while the
                        // walk goes on.
                        List<Event> tempList = new List<Event>();
                        foreach (Event element in elists)
                        {
                            tempList.Add(element);
                        }

                        int startIndex = 0;
                        for (int i = 0; i < tempList.Count; ++i)
                        {
                            if (tempList[i].Message.Contains("Awareness") || tempList[i].Message.Contains("awareness"))
                            {
                                startIndex = i;
                                break;
                            }
                        }
                        for (int i = 0; i < tempList.Count; ++i)
                        {
                            if (tempList[i].Message.Contains("Awareness") || tempList[i].Message.Contains("awareness"))
                            {
                                newList.Add(tempList[i]);
                            }
                            // A carriage return closes a batch. With one or no event gathered, the
                            // batch is kept and grows into the next segment.
                            if (tempList[i].Message.Contains("\r"))
                            {
                                if (newList.Count > 1)
                                {
                                    Event tempEvent = Chunk(newList);
                                    // A result message of "Not possible" leaves the queue
                                    // untouched and starts a fresh batch.
                                    if (tempEvent.Message == "Not possible")
                                    {
                                        newList.Clear();
                                    }
                                    else
                                    {
                                        // The closing event is removed even when it is not an
                                        // awareness event, and the merged event goes to the end,
                                        // not to the batch's place. Example: [A1, A2, B\r], with
                                        // A1 and A2 awareness events, becomes [K].
                                        if (tempList[i].Message.Contains("\r"))
                                            elists.Remove(tempList[i]);
                                        foreach (Event element in newList)
                                        {
                                            elists.Remove(element);
                                        }
                                        elists.Add(tempEvent);

                                        newList.Clear();
                                    }
                                }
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
