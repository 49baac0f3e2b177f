/*
 * Counts chat messages per sender and replaces each disconnected receiver's queue with one summary
 * event. Compact walks the shared event queue and finds events whose text contains
 * "TransactionalMessage". For each one it increments a MessageCounter for the sender name and
 * re-grades its ActivityLevel, then writes every counter into a "ChatFrequency:" message. The
 * counter list belongs to the compactor, not to a queue, so each summary includes totals from
 * earlier passes and from other receivers' queues. A semaphore keeps Compact calls from running at
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoFramework;
using System.Threading;
using TelepointerApplication;

namespace CompactorPlugins
{
    /// <summary>
    /// Running tally for one sender name; MessageCount only goes up, and UpdateActivityLevel is
    /// called after each increment to refresh ActivityLevel.
    /// </summary>
    public class MessageCounter
    {
        public int MessageCount;
        public String ClientName;
        public ActivityLevelEnum ActivityLevel;

        public MessageCounter()
        {
            MessageCount = 0;
            ActivityLevel = ActivityLevelEnum.Zero;
        }

        /// <summary>
        /// Counts above 12 give Extreme, 6-7 High, 3-5 Medium, 1-2 Low; counts 8 to 12 match no
        /// branch and keep the previous level.
        /// </summary>
        public void UpdateActivityLevel()
        {
            int upperLimitLevel = 12;
            int mediumLimitLevel = 8;
            int lowLimitLevel = 6;
            int zeroLimitLevel = 3;

            // The second test implies the first, so this branch reduces to MessageCount > 12; for
            // example, 13 gives Extreme.
            if (MessageCount >= mediumLimitLevel && MessageCount > upperLimitLevel)
            {
                ActivityLevel = ActivityLevelEnum.Extreme;
            }
            else if (MessageCount >= lowLimitLevel && MessageCount < mediumLimitLevel)
            {
                ActivityLevel = ActivityLevelEnum.High;
            }
            else if (MessageCount >= zeroLimitLevel && MessageCount < lowLimitLevel)
            {
                ActivityLevel = ActivityLevelEnum.Medium;
            }
            else if (MessageCount < zeroLimitLevel && MessageCount >  0)
            {
                ActivityLevel = ActivityLevelEnum.Low;
            }
        }
    }

    public class ChatFrequencyCompactor : Compactor
    {
        /// <summary>
        /// Serialises Compact calls so the counter list is not updated from two threads at once.
        /// </summary>
        private Semaphore semaphor = new Semaphore(1, 1);
        /// <summary>
        /// Holds one counter per distinct sender name, in order of first appearance; it is never
        /// cleared, so it grows with each new name.
        /// </summary>
        private List<MessageCounter> _MessageCounterList = new List<MessageCounter>();

        public ChatFrequencyCompactor()
        {
            this.Events = EventQueue.Instance;
        }

        /// <summary>
        /// Returns -1 when the client has no counter yet.
        /// </summary>
        private int Indexof(string clientname)
        {
            // Linear scan by exact string match; Compact adds a name only after a -1 result, so a
            // name appears at most once.
            int index = -1;
            for (int i = 0; i < _MessageCounterList.Count; i++)
            {
                if (_MessageCounterList[i].ClientName == clientname)
                    return i;
                

            }

            return index;
        }

        public override void Compact()
        {
            try
            {  
                // The semaphore is taken inside the try and released after the empty catch, so it
                // is freed even if a pass throws part way.
                semaphor.WaitOne();
                // Counts chat messages only from queues flagged Disconnected, and the totals
                // persist across calls.
                foreach (KeyValuePair<string, ReceiverInfo> q in Events.GetStoredEvents())
                {
                    if(q.Value.Disconnected)
                    {
                        List<Event> activeUsersEventQueue = q.Value.EventList;

                        for (int i = 0; i < activeUsersEventQueue.Count; i++)
                        {

                            if (activeUsersEventQueue[i].Message.Contains("TransactionalMessage"))
                            {
                                int index = Indexof(activeUsersEventQueue[i].SenderName);
                                // A new sender starts at count 1, so its first level is Low.
                                if (index == -1)
                                {
                                    MessageCounter NewCounter = new MessageCounter();
                                    NewCounter.ClientName = activeUsersEventQueue[i].SenderName;
                                    NewCounter.MessageCount++;
                                    NewCounter.UpdateActivityLevel();
                                    _MessageCounterList.Add(NewCounter);
                                }
                                else
                                {

                                    _MessageCounterList[index].MessageCount++;
                                    _MessageCounterList[index].UpdateActivityLevel();
                                }
                            }
                        }

                        // The queue is then replaced by one "ChatFrequency:name-level+name-level"
                        // event summarising every client seen so far.
                        if (activeUsersEventQueue.Count > 0 && _MessageCounterList.Count > 0)
                        {
                            Event oneEventAggregate = new Event();
                            oneEventAggregate.SenderName = activeUsersEventQueue[activeUsersEventQueue.Count - 1].SenderName;
                            oneEventAggregate.SenderIP = activeUsersEventQueue[activeUsersEventQueue.Count - 1].SenderIP;
                            // Example: counters A with 4 messages and B with 1 give
                            // "ChatFrequency:A-Medium+B-Low"; the enum value is written by its
                            // name.
                            oneEventAggregate.Message = "ChatFrequency:" + _MessageCounterList[0].ClientName + "-" + _MessageCounterList[0].ActivityLevel;

                            for (int i = 1; i < _MessageCounterList.Count; i++)
                                oneEventAggregate.Message += "+" + _MessageCounterList[i].ClientName + "-" + _MessageCounterList[i].ActivityLevel;

                            // Every event in the queue is removed, chat or not, including any
                            // earlier summary, before the new summary is added.
                            activeUsersEventQueue.Clear();

                            if (oneEventAggregate.Message != "null")
                                activeUsersEventQueue.Add(oneEventAggregate);
                        }

                    }
                }

            }
            catch (Exception) { }
            

            semaphor.Release();

        }
    }
}
