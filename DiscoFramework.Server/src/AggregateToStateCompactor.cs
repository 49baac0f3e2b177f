/*
 * Folds selected events of each disconnected receiver into one state event, and keeps a shared
 * list of client managers. AggregateToStateCompactor.Compact walks the receivers from
 * Events.GetStoredEvents and pulls out, in queue order, every event whose message names one of
 * seven markers. It hands them to the subclass's AggregateToState, whose result replaces an
 * earlier state event or is appended. ClientManagerList is created on first read and holds the
 * ClientManager list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{    
    public abstract class AggregateToStateCompactor : Compactor
    {
        Semaphore semaphor = new Semaphore(1, 1);
        public abstract Event AggregateToState(List<Event> events);
        public override void Compact()
        {
            semaphor.WaitOne();
            // Any exception escaping this block ends the pass over the remaining receivers; the
            // catch still releases the semaphore.
            try
            {
                // Starts with the default constructor's message "null" and is declared outside the
                // loop, so it carries the last folded event from one receiver to the next.
                Event newEvent = new Event();
                foreach (KeyValuePair<string, ReceiverInfo> eventList in Events.GetStoredEvents())
                {
                    if (eventList.Value.Disconnected)
                    {
                        List<Event> newList = new List<Event>();
                        List<Event> elists = eventList.Value.EventList;
                        // A copy of the whole queue, used only to restore it when folding fails.
                        List<Event> before = new List<Event>(elists);
                        for (int i = 0; i < elists.Count; ++i)
                        {
                            Event element = elists[i];
                            if (element.Message.Contains("Highlight") || element.Message.Contains("DragMovingsymbols")
                                || element.Message.Contains("remoteTextMessage") || element.Message.Contains("SummaryState")
                                || element.Message.Contains("SelectMovingSymbols") || element.Message.Contains("DropMovingSymbols") || element.Message.Contains("DrawingSketch"))
                            {
                                newList.Add(element);
                                // Removing shifts later events left, so i steps back to look at
                                // the same index again. Example: [A Highlight, B, C SummaryState]
                                // leaves newList [A, C] and the queue [B].
                                elists.RemoveAt(i);
                                --i;
                            }
                        }
                        if (newList.Count > 0)
                        {
                            try
                            {
                                newEvent = AggregateToState(newList);
                            }
                            catch (Exception)
                            {
                                // A batch that cannot be folded goes back in its places, ahead of
                                // any event that arrived meanwhile, and the next receiver follows.
                                elists.RemoveRange(0, before.Count - newList.Count);
                                elists.InsertRange(0, before);
                                continue;
                            }
                            bool ignore = false;
                            // Only the first event whose message contains "AggregateToState" is
                            // overwritten, in its place; with none, the folded event goes to the
                            // end, so [B] becomes [B, X].
                            for (int i = 0; i < elists.Count; ++i)
                            {
                                if (elists[i].Message.Contains("AggregateToState"))
                                {
                                    elists[i] = newEvent;
                                    ignore = true;
                                    break;
                                }
                            }
                            if (!ignore)
                                elists.Add(newEvent);
                        }
                        if (newEvent.Message != "null")
                        {
                            newList.Clear();
                        }
                    }
                }
                semaphor.Release();
            }
            catch (Exception)
            { semaphor.Release(); }
        }
    }
    public class ClientManagerList
    {
        private static ClientManagerList instance;
        /// <summary>
        /// This variable contains the list of receivers who joined this particular session in case the server
        /// is a central distributor. This is a list of client ip address and names
        /// </summary>
        private  List<ClientManager> clientList;
        public ClientManagerList()
        {
            clientList = new List<ClientManager>();
        }
        /// <summary>
        /// Built on first read without a lock, and the constructor is public, so more than one
        /// instance can exist.
        /// </summary>
        public static ClientManagerList Instance
        {
            get
            {
                if (instance == null)
                    instance = new ClientManagerList();
                return instance;
            }
        }
        /// <summary>
        /// Returns the live list, so changes made by callers are seen by every holder of the
        /// instance.
        /// </summary>
        public List<ClientManager> getClientManagerList()
        {
            return clientList;
        }
    }
}
