/*
 * Buffers, for each client name, the messages sent by every other client. On_EventReceived appends
 * a fresh Event to every queue except the sender's. Each heartbeat drops from the sender's own
 * queue every event whose sequence number is at or below the one it reports. Connect, disconnect
 * and reconnect handlers create a queue, stamp its disconnection time and raise
 * KnockReconnectionManager. Two timers act on disconnected queues: one runs the registered
 * compactors by seconds disconnected, and the other logs the total event size at fixed minute
 * windows. One semaphore serialises additions, purges and the size pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;

namespace DiscoFramework
{
    public class EventQueue
    {
        /// <summary>
        /// Created lazily by Instance on first access.
        /// </summary>
        private static EventQueue instance = null;
        /// <summary>
        /// One ReceiverInfo per client name, plus the optional latecomer entry; its EventList holds
        /// the events the heartbeat purge has not yet removed.
        /// </summary>
        private SortedList<string, ReceiverInfo> _event_Queue;
        private Compactor _compactor = null;
        private List<Compactor> _compactorlst = null;
        /// <summary>
        /// Raised when a known client reconnects, and for the latecomer entry when a new client
        /// connects, with the name and IP to pass on.
        /// </summary>
        public event ReconnectionManagerKnockingEventHandler KnockReconnectionManager;

        /// <summary>
        /// Cleared while a compaction pass runs, so that an overlapping timer tick skips instead of
        /// compacting at the same time.
        /// </summary>
        private bool compactdone = true;
        /// <summary>
        /// Fires OnTimedEvent every 10 seconds, while _aTimer2 fires OnWriteMemorySize every 11
        /// seconds.
        /// </summary>
        private static System.Timers.Timer _aTimer;
        private static System.Timers.Timer _aTimer2;
        /// <summary>
        /// Sum of GetSize over one snapshot, reset before each window's sum.
        /// </summary>
        private long EventQueueSize = 0;
        private List<int> QueueLength;
        /// <summary>
        /// Each flag lets its minute window log only once per EventQueue, shared by all receivers,
        /// so once one disconnected queue logs a window no other queue logs it.
        /// </summary>
        private bool CountMin1 = true, CountMin2 = true, CountMin10 = true, CountMin60 = true,
            CountMin300 = true, CountMin720 = true;
        
        private List<SenderEventInfo> clientList;

        /// <summary>
        /// Taken by purgeEventQueue and OnWriteMemorySize, which each copy an event list before
        /// walking it, and by On_EventReceived and On_ClientConnected, which add to the lists.
        /// </summary>
        private Semaphore semaphor = new Semaphore(1, 1);

        /// <summary>
        /// Set false during a size pass and back to true at its end or on failure.
        /// </summary>
        private bool CalculationDone = true;
        /// <summary>
        /// Keeps ReconnectionManager.Instance.Subscribe to a single call, however many
        /// ClientManagers subscribe.
        /// </summary>
        private bool _RMSubscribe = false;
        private DateTime _disconnectionTime;
       

        /// <summary>
        /// Starts both timers at once, so ticks may come before any client subscribes; those ticks
        /// find no disconnected queue unless the latecomer entry exists.
        /// </summary>
        public EventQueue()
        {            
            _event_Queue = new SortedList<string, ReceiverInfo>();
            clientList = new List<SenderEventInfo>();
            _aTimer = new System.Timers.Timer(10000);
            _aTimer2 = new System.Timers.Timer(11000);
            // Hook up the Elapsed event for the timer.
            _aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            _aTimer2.Elapsed += new ElapsedEventHandler(OnWriteMemorySize);
            
            // Setting Enabled to true starts the timer. Elapsed then runs on a thread-pool thread,
            // alongside the client event handlers.
            _aTimer.Interval = 10000;
            _aTimer.Enabled = true;

            _aTimer2.Interval = 11000;
            _aTimer2.Enabled = true;

            QueueLength = new List<int>();
            // With late comers accommodated, a latecomer queue is seeded as already disconnected.
            // It collects events from every sender not named latecomer, and both timers treat it
            // as disconnected from startup.
            if (DISCOFramework.Instance.LateComerAccomodated)
            {
                ReceiverInfo info = new ReceiverInfo();
                info.Disconnected = true;
                info.DisconnectionTime = DateTime.Now;
                _event_Queue.Add("latecomer", info);
            }

        }

        /// <summary>
        /// Registers a compactor for the timer pass. The list is created on the first add, and
        /// while it is null OnTimedEvent compacts nothing.
        /// </summary>
        public void AddCompactor(Compactor cmp)
        {
            if (Compactors == null)
                Compactors = new List<Compactor>();

            Compactors.Add(cmp);
        }

        public Compactor Compactor
        {
            get { return this._compactor; }
            set { this._compactor = value; }
        }

        public List<Compactor> Compactors
        {
            get { return this._compactorlst; }
            set { this._compactorlst = value; }
        }


        /// <summary>
        /// Runs every 11 seconds while holding the semaphore, so events cannot be added or purged
        /// while it sums. For each disconnected queue it takes the minutes since disconnection.
        /// When they fall in one of the fixed windows, it logs that queue's total GetSize and its
        /// length to QueueLengthWriter and the console.
        /// </summary>
        private void OnWriteMemorySize(Object source, ElapsedEventArgs e)
        {
            semaphor.WaitOne();
            try
            {
                // CalculationDone is true on entry, because both the normal path and the catch set
                // it back before releasing.
                if (CalculationDone)
                {
                    CalculationDone = true;
                    // Enumerates a copy of the singleton's sorted list, so a change to the list
                    // during the pass does not break the loop.
                    foreach (var rcvInfo in EventQueue.Instance.GetStoredEvents().ToList())
                    {
                        if (rcvInfo.Value.Disconnected)
                        {
                            // Minutes here, unlike the seconds used by OnTimedEvent: 90 seconds
                            // disconnected gives 1.5.
                            TimeSpan totaltime = System.DateTime.Now.Subtract(rcvInfo.Value.DisconnectionTime);
                            double DiscPeriod = totaltime.TotalMinutes;

                            List<Event> TmplstEvt = new List<Event>();

                            // len is read once; the bound check below stops the copy early if the
                            // list shrinks during it.
                            int len = rcvInfo.Value.EventList.Count;

                            for (int k = 0; k < len; k++)
                            {
                                if (k < rcvInfo.Value.EventList.Count)
                                    TmplstEvt.Add(rcvInfo.Value.EventList[k]);
                            }
                            // The sums below walk the snapshot, so they count what it holds.
                            len = TmplstEvt.Count;


                            EventQueueSize = 0;
                            CalculationDone = false;
                            // Windows are checked independently and some overlap: at 14.5 minutes
                            // both [10,15] and [14,16) log. Windows with a CountMin flag log only
                            // the first time; the others log on every 11-second tick inside them.
                            if (DiscPeriod >= 1 && DiscPeriod < 2 && CountMin1)
                            {
                                EventQueueSize = 0;

                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    // Both branches add GetSize, so the total covers every event
                                    // whatever its message.
                                    if (ev.Message.Contains("AggregateToState"))
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                    else
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                }

                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin1 = false;
                            }



                            // Logs on every tick in [61,65). Clearing CountMin1 here means a queue
                            // that disconnects later no longer logs its 1-minute window.
                            if (DiscPeriod >= 61 && DiscPeriod < 65)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    if (ev.Message.Contains("AggregateToState"))
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                    else
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin1 = false;
                            }


                            // Clearing CountMin2 here likewise stops the 2-to-4-minute window from
                            // logging for any queue afterwards.
                            if (DiscPeriod >= 79 && DiscPeriod <= 81)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    EventQueueSize += ev.GetSize();
                                }

                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin2 = false;
                            }

                            // Inclusive at both ends, and then disabled for every queue.
                            if (DiscPeriod >= 2 && DiscPeriod <= 4 && CountMin2)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    EventQueueSize += ev.GetSize();
                                }

                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin2 = false;
                            }


                            // A 0.2-minute window, which is 12 seconds, with no flag; with
                            // 11-second ticks it logs once or twice.
                            if (DiscPeriod >= 5 && DiscPeriod < 5.2)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    EventQueueSize += ev.GetSize();
                                }

                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                            }



                            if (DiscPeriod >= 10 && DiscPeriod <= 15 && CountMin10)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    EventQueueSize += ev.GetSize();
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin10 = false;
                            }

                            // No flag: about ten ticks fall in these two minutes, and each one
                            // logs.
                            if (DiscPeriod >= 14 && DiscPeriod < 16)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    Event ev = TmplstEvt[i];
                                    if (ev.Message.Contains("AggregateToState"))
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                    else
                                    {
                                        EventQueueSize += ev.GetSize();
                                    }
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                            }

                            // Again 0.2 minutes, so it logs once or twice.
                            if (DiscPeriod >= 30 && DiscPeriod <= 30.2)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    EventQueueSize += TmplstEvt[i].GetSize();
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                            }

                            // Logs once, though it overlaps the repeating [61,65) window above.
                            if (DiscPeriod >= 60 && DiscPeriod <= 65 && CountMin60)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    EventQueueSize += TmplstEvt[i].GetSize();
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin60 = false;
                            }

                            if (DiscPeriod >= 300 && DiscPeriod <= 305 && CountMin300)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    EventQueueSize += TmplstEvt[i].GetSize();
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin300 = false;
                            }

                            if (DiscPeriod >= 720 && DiscPeriod <= 725 && CountMin720)
                            {
                                EventQueueSize = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    EventQueueSize += TmplstEvt[i].GetSize();
                                }
                                DISCOFramework.Instance.QueueLengthWriter.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                DISCOFramework.Instance.QueueLengthWriter.Flush();
                                Console.WriteLine(DiscPeriod + "min Memory size long:" + EventQueueSize + " QueueLength:" + len);
                                CountMin720 = false;
                            }
                            // Drops the snapshot's references; the queue itself is untouched.
                            TmplstEvt.Clear();
                        }
                    }
                }
                CalculationDone = true;
                semaphor.Release();
            }
            catch (Exception)
            {
                // Release on failure too, and mark the calculation done. Otherwise later ticks and
                // every purgeEventQueue call would block on WaitOne, or skip the logging, forever.
                CalculationDone = true;
                semaphor.Release();
            }
        }

        /// <summary>
        /// Every 10 seconds, runs each registered compactor whose Timeline holds the seconds since
        /// a queue disconnected, with Start inclusive and End exclusive. Example: a compactor with
        /// Start 30 and End 60 runs for a queue disconnected 45 seconds ago. Compact runs once per
        /// matching queue, so two queues in range call it twice. No semaphore is taken here.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Skips the tick if the previous pass is still running, since Elapsed can fire again
            // before it returns.
            if (compactdone)
            {
                compactdone = false;
                // The flag is set again even when a pass fails, so the next tick compacts.
                try
                {
                    // A copy is walked: a client that logs in during the pass adds a queue.
                    foreach (var rcvInfo in EventQueue.Instance.GetStoredEvents().ToList())
                    {
                        if (rcvInfo.Value.Disconnected && Compactors != null)
                        {
                            TimeSpan totaltime = System.DateTime.Now.Subtract(rcvInfo.Value.DisconnectionTime);
                            double DiscPeriod = totaltime.TotalSeconds;

                            foreach (Compactor compactor in Compactors)
                            {
                                if (DiscPeriod >= compactor.Timeline.Start && DiscPeriod < compactor.Timeline.End)
                                {
                                    compactor.Compact();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    compactdone = true;
                }

            }
        }

        //helper 

        public SortedList<string, ReceiverInfo> GetStoredEvents()
        {
            // Returns the live list, not a copy; both timer passes copy it before walking it.
            return this._event_Queue;
        }
        //Instance
        public static EventQueue Instance
        {
            // The first access builds the queue, which starts both timers and reads
            // DISCOFramework.Instance.
            get
            {
                if (instance == null)
                    instance = new EventQueue();
                return instance;
            }
        }

        /// <summary>
        /// Wires one ClientManager's events to this queue. Call it once per ClientManager, since
        /// each call adds another set of handlers.
        /// </summary>
        public void Subscribe(ClientManager CM)
        {
            CM.KeyReceived += new KeyReceivedEventHandler(On_EventReceived);
            CM.ClientDisconnected += new DisconnectedEventHandler(On_Disconnected);
            CM.ClientReconnected += new ReconnectionEventHandler(On_ClientReconnected);
            CM.ClientConnected += new ConnectionEventHandler(On_ClientConnected);
            CM.HearBeatReceived += new SequenceNumberHandler(On_HearBeatReceived);
            if (!_RMSubscribe)
            {
                ReconnectionManager.Instance.Subscribe();
                _RMSubscribe = true;
            }
        }

        /// <summary>
        /// Raises KnockReconnectionManager only if the client has a queue and a handler is
        /// attached. The queue's Disconnected flag and stored events are not changed here.
        /// </summary>
        public void On_ClientReconnected(object sender, ClientEventArgs cm)
        {
            foreach (var rcvInfo in EventQueue.Instance.GetStoredEvents())
            {
                if (rcvInfo.Key == cm.SenderName)
                {
                    if (KnockReconnectionManager != null)
                    {
                        ReconnectionEventArgs args = new ReconnectionEventArgs();
                        args.SenderIP = cm.IP;
                        args.SenderName = cm.SenderName;
                        KnockReconnectionManager(this, args);
                    }
                    break;
                }
            }
        }
        public void On_HearBeatReceived(object sender, SequenceNumberEventArgs e)
        {
            // The heartbeat's ReceivedSequenceNumber makes the sender's queue drop every event up
            // to and including it.
            purgeEventQueue(e.ReceivedSequenceNumber, e.SenderName);
        }

        /// <summary>
        /// Returns the named client's position in ClientManagerList order, or -1 when it is absent.
        /// </summary>
        private int IndexOfClient(string clientName)
        {
            int index = -1;
            foreach (var cm in ClientManagerList.Instance.getClientManagerList())
            {
                index++;
                if (cm.ClientName == clientName)
                {
                    return index;
                }
            }
            return -1;
        }


        /// <summary>
        /// A repeated name keeps its existing queue and buffered events; only a new name gets an
        /// empty ReceiverInfo.
        /// </summary>
        public void On_ClientConnected(object sender, ConnectionEventArgs e)
        {
            ReceiverInfo rcv = new ReceiverInfo();

            if (_event_Queue.ContainsKey(e.SenderName) == false)
            {
                semaphor.WaitOne();
                try
                {
                    _event_Queue.Add(e.SenderName, rcv);
                }
                finally
                {
                    semaphor.Release();
                }
                // For a new client with late comers accommodated, knocks on the reconnection
                // manager under the name latecomer but with the new client's IP.
                if (DISCOFramework.Instance.LateComerAccomodated)
                {
                    foreach (var rcvInfo in EventQueue.Instance.GetStoredEvents())
                    {
                        if (rcvInfo.Key == "latecomer")
                        {
                            if (KnockReconnectionManager != null)
                            {
                                ReconnectionEventArgs args = new ReconnectionEventArgs();
                                args.SenderIP = e.SenderIP;
                                args.SenderName = "latecomer";
                                KnockReconnectionManager(this, args);
                            }
                            break;
                        }
                    }
                }

            }



        }
        /// <summary>
        /// Stamps the named queue as disconnected now, and a name with no queue is ignored. Both
        /// timers measure from this time.
        /// </summary>
        public void On_Disconnected(object sender, ClientEventArgs e)
        {
            foreach (var rcvInfo in EventQueue.Instance.GetStoredEvents())
            {
                if (rcvInfo.Key == e.SenderName)
                {
                    rcvInfo.Value.Disconnected = true;
                    rcvInfo.Value.DisconnectionTime = System.DateTime.Now;
                    break;
                }
            }
        }
        /// <summary>
        /// Under the semaphore, appends a new Event to every queue except the sender's own,
        /// including the latecomer entry. Each queue gets its own Event object, so changes to one
        /// queue's entries do not touch another's.
        /// </summary>
        public void On_EventReceived(object sender, EventReceivedArgs e)
        {
            semaphor.WaitOne();
            try
            {
                foreach (var rcvInfo in _event_Queue)
                {
                    if (rcvInfo.Key != e.SenderName)
                    {
                        Event event_ = new Event(e.Message, e.SequenceNumber, System.DateTime.Now);
                        event_.SenderName = e.SenderName;
                        event_.SenderIP = e.SenderIP;

                        rcvInfo.Value.EventList.Add(event_);
                    }
                }
            }
            finally
            {
                semaphor.Release();
            }
        }


        /// <summary>
        /// Removes from the sender's queue every event whose SequenceNumber is at or below sn; for
        /// example, 3, 4, 5, 6 with sn 4 leave 5 and 6. It walks a copy because removing from a
        /// List while enumerating it throws. An unknown sender makes the indexer throw
        /// KeyNotFoundException, and the catch still releases the semaphore.
        /// </summary>
        public void purgeEventQueue(int sn, string senderName)
        {
            try
            {
                semaphor.WaitOne();
                ReceiverInfo rcvinfo = _event_Queue[senderName];
                if (rcvinfo.EventList.Count > 0)
                {
                    List<Event> storedEvents = rcvinfo.EventList;
                    List<Event> copyOfEvents = new List<Event>();
                    foreach (var ev in storedEvents)
                    {
                        copyOfEvents.Add(ev);
                    }
                    foreach (Event ev in copyOfEvents)
                    {
                        if (ev.SequenceNumber <= sn)
                        {
                            storedEvents.Remove(ev);
                        }
                    }
                    copyOfEvents.Clear();
                }
                semaphor.Release();
            }
            catch (Exception)
            {
                semaphor.Release();
            }
        }



        /// <summary>
        /// Returns the index of the first event whose SequenceNumber is at least SN, the list
        /// length if none is, and -1 for an empty list. Example: numbers 3, 5, 8 give 1 for SN 5, 2
        /// for SN 6 and 3 for SN 9.
        /// </summary>
        public int getIndexforLastReceivedKey(int SN, List<Event> lKS)
        {
            int index = 0;
            if (lKS.Count == 0) return -1;
            foreach (Event key in lKS)
            {
                if (key.SequenceNumber >= SN)
                {
                    break;
                }
                index++;
            }
            return index;
        }
    }
}
