/*
 * Sets up replay of EventQueue's shared stored-events list. Replayer is a singleton built in a
 * static field, so the first use of the type starts its background loop. That loop never ends and
 * checks the list again and again without sleeping. Subscribers to Replayer.ReplayEvent, and to
 * the plugin's ReplayEvent, receive events on that worker thread. ReplayerPre has the same Events,
 * Replay and ReplayEvent members as ReplayerPlugin, with an empty Replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;

namespace DiscoFramework
{   
    /// <summary>
    /// Its Replay does nothing, and OnReplayEvent raises ReplayEvent only when it has subscribers.
    /// </summary>
    public class ReplayerPre
    {
        public event ReplayEventHandler ReplayEvent;
        
        private EventQueue _evnts;

        /// <summary>
        /// Events to be replayed
        /// </summary>
        public EventQueue Events
        {
            get { return _evnts; }
            set { _evnts = value; }
        }

        /// <summary>
        /// Use to initialize the replay 
        /// </summary>
        public virtual void Replay()
        {
        }

        public virtual void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            if (ReplayEvent != null)
            {
                ReplayEvent(sender, e);
            }
        }

    }

    /// <summary>
    /// Description of Replayer.
    /// </summary>
    public class Replayer
    {
        #region ---Replayer instance variable--------------------------------------
        /// <summary>
        /// The static initialiser constructs the instance, and that construction starts the worker
        /// thread.
        /// </summary>
        private static Replayer instance = new Replayer();

        public static Replayer Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion
        
        public event ReplayEventHandler ReplayEvent;

        public void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            if (ReplayEvent != null)
            {
                ReplayEvent(sender, e);
            }
        }

        /// <summary>
        /// The loop only ever calls ReplayerPlugins[0]. Later entries are kept but not replayed.
        /// </summary>
        public void AddReplayerPlugin(ReplayerPlugin replayer)
        {
            ReplayerPlugins.Add(replayer);
        }


        public List<ReplayerPlugin> ReplayerPlugins = new List<ReplayerPlugin>();

        #region instance private variables for the DISCOFramework
        //a flag to guide (semaphor for ReplayerPlugins)
        private bool _callReplayerPlugin = true;
        private bool _callReplayer = true;
        /// <summary>
        /// The semaphore starts with one free slot. Each pass takes it and releases it on both the
        /// normal path and the exception path.
        /// </summary>
        private Semaphore semaphor = new Semaphore(1, 1);
        #endregion
        public Replayer()
        {
            BackgroundWorker replayerThread = new BackgroundWorker();
            replayerThread.WorkerSupportsCancellation = true;
            replayerThread.DoWork += new DoWorkEventHandler(replayerThread_DoWork);
            replayerThread.RunWorkerAsync();
        }

        /// <summary>
        /// Returns the index of the first stored event whose Message contains '^', or -1 when none
        /// does. A stored event with a null Message makes Contains throw.
        /// </summary>
        public int checkForReconnectionSymbol(String symbol)
        {
            foreach (ApplicationEvent e in EventQueue.Instance.getStoredEvents())
            {
                if (e.Message.Contains("^"))
                {
                    return EventQueue.Instance.getStoredEvents().IndexOf(e);
                }
            }
            return -1;
        }

        /// <summary>
        /// With 30 or more stored events, replay goes to the first registered plugin. With fewer,
        /// each event is raised here directly and then removed from the stored list.
        /// </summary>
        public void replayerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // The threshold for handing over to the plugin: 29 stored events are raised here,
            // while 30 go to the plugin.
            int minnumberofEvents=30;
            while (true)
            {
                try
                {
                    semaphor.WaitOne();
                
                List<ApplicationEvent> eventQueue = EventQueue.Instance.getStoredEvents();
                if(_callReplayer == true)
                {
                    _callReplayer = false;
                    // If no plugin is registered, ReplayerPlugins[0] throws, and the catch below
                    // releases the semaphore and lets the next pass try again.
                    if (eventQueue.Count >= minnumberofEvents )
                    {
                        if (_callReplayerPlugin == true)
                        {
                            _callReplayerPlugin = false;
                            // The plugin handles the list itself, including removal. This loop
                            // removes nothing on this path, so any event the plugin leaves is seen
                            // again on the next pass.
                            ReplayerPlugins[0].Replay();
                            _callReplayerPlugin = true;
                        }
                    }
                    else
                    {
                        if(eventQueue.Count > 0)
                        {
                            // The copy is taken under the list's lock, so the handlers below run
                            // without holding it, and events added meanwhile cannot disturb the
                            // iteration.
                            List<ApplicationEvent> copyOfeventQueue = new List<ApplicationEvent>();
                            lock (eventQueue)
                                foreach(ApplicationEvent ev in eventQueue)
                                    copyOfeventQueue.Add(ev);
                            // Events are raised in list order. If a handler throws, control jumps
                            // to the catch before the removal below, so every copied event stays
                            // stored and is raised again on a later pass.
                            for(int i = 0; i < copyOfeventQueue.Count;)
                            {
                                ReplayEventArgs replayEventArgs = new ReplayEventArgs();
                                replayEventArgs.ReceivedEvent = copyOfeventQueue[i];
                                OnReplayEvent(this, replayEventArgs);
                                i++;
                            }
                            // Removing the events raised keeps the next pass from raising them
                            // again; one that arrived during dispatch is left for the next pass.
                            lock (eventQueue)
                                eventQueue.RemoveRange(0, copyOfeventQueue.Count);
                            while(copyOfeventQueue.Count > 0)
                                copyOfeventQueue.RemoveAt(0);
                        }
                    }
                }

                semaphor.Release();
                // The catch path resets both flags, so a pass that threw does not leave replay
                // switched off.
                _callReplayer = true;
                }
                catch (Exception)
                {
                    semaphor.Release();
                    _callReplayerPlugin = true;
                    _callReplayer = true;
                }

            }
        }
    }
}
