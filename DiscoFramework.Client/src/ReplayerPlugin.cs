/*
 * Defines the plugin base that Replayer hands the stored events to, and three plugins that each
 * consume EventQueue's stored list. A plugin's Replay reads that list, raises events through its
 * own ReplayEvent via OnReplayEvent, and removes the events it took, so the list shrinks between
 * passes. DefaultReplayer raises events back to back. DoubleSpeedReplayer spaces them at half
 * their recorded gaps from StartIndex on. HeatmapDisplay re-parses message text and expands a
 * reconnection summary into separate events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoFramework
{
    /// <summary>
    /// The base Replay does nothing, and Events and TimeFrame are only stored here, so each
    /// subclass supplies both the list access and the pacing.
    /// </summary>
    public abstract class ReplayerPlugin
    {
        EventQueue _evnts;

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
        
        public event ReplayEventHandler ReplayEvent;

        public TimeLine TimeFrame
        {
            get;
            set;
        }

        /// <summary>
        /// Raises on the caller's thread, which for a plugin is the Replayer worker. With no
        /// subscribers the event is dropped.
        /// </summary>
        public virtual void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            if (ReplayEvent != null)
            {
                ReplayEvent(sender, e);
            }
        }
    }

    /// <summary>
    /// Keeps the list returned at construction, raises every event in it in order, then removes
    /// those from that same list.
    /// </summary>
    public class DefaultReplayer : ReplayerPlugin
    {
        List<ApplicationEvent> events;

        public DefaultReplayer()
        {
            events = EventQueue.Instance.getStoredEvents();
        }


        public override void Replay()
        {
            //Replays all the content of the eventqueue
            List<ApplicationEvent> copyOfevents = new List<ApplicationEvent>();
            // The copy is taken under the list lock, so the handlers run without holding it.
            lock (events)
                foreach(ApplicationEvent ev in events)
                    copyOfevents.Add(ev);
            for(int i = 0; i < copyOfevents.Count;)
            {
                ReplayEventArgs replayEventArgs = new ReplayEventArgs();
                replayEventArgs.ReceivedEvent = copyOfevents[i];
                OnReplayEvent(this, replayEventArgs);
                i++;
            }
            // Only the events raised are removed; one that arrived meanwhile stays for the next pass.
            lock (events)
                events.RemoveRange(0, copyOfevents.Count);
            while(copyOfevents.Count >0)
                copyOfevents.RemoveAt(0);
        }

        public override void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            base.OnReplayEvent(sender, e);
        }
    }
    /// <summary>
    /// Events before StartIndex are raised back to back. From StartIndex on, each event is raised
    /// and then followed by a pause of half the time since the previous raised event, capped at one
    /// second.
    /// </summary>
    public class DoubleSpeedReplayer : ReplayerPlugin
    {
        /// <summary>
        /// An index into the stored list, not a sequence number. The default of 0 means every event
        /// is paced.
        /// </summary>
        private int _startIndex = 0;

        public int StartIndex
        {
            get
            {
                return _startIndex;
            }
            set
            {
                _startIndex = value;
            }
        }

        public DoubleSpeedReplayer()
        {
            // Events holds EventQueue's singleton, and Replay fetches its stored list on each
            // call.
            Events = EventQueue.Instance;
        }

        public DoubleSpeedReplayer(int startindex)
        {
            StartIndex = startindex;
            Events = EventQueue.Instance;
            
        }

        public override void Replay()
        {
            try
            {
                List<ApplicationEvent> eventstoreplay = Events.getStoredEvents();

                int counter = 0;
                ApplicationEvent olderev = null;
                // Count is read again on each turn, so events appended during the pauses are also
                // raised and counted for removal.
                while (counter < eventstoreplay.Count)
                {
                    // Events with a null MessageTypeTag are neither raised nor used for timing.
                    // They are still removed at the end, because counter passes over them.
                    if(eventstoreplay[counter].MessageTypeTag != null && counter < this.StartIndex)
                    {
                        ReplayEventArgs replayingEventArgs = new ReplayEventArgs();
                        replayingEventArgs.ReceivedEvent = eventstoreplay[counter];
                        OnReplayEvent(this, replayingEventArgs);
                        olderev = eventstoreplay[counter];
                    }
                    else
                    {
                        if(eventstoreplay[counter].MessageTypeTag != null && counter >= this.StartIndex)
                        {
                            TimeSpan intervalspan = TimeSpan.Zero;
                            if(eventstoreplay[counter].MessageTypeTag != null)
                            {                         
                                ApplicationEvent newerev = eventstoreplay[counter];
                                ReplayEventArgs replayingEventArgs = new ReplayEventArgs();
                                replayingEventArgs.ReceivedEvent = newerev;
                                OnReplayEvent(this, replayingEventArgs);
                                // The first paced event with no earlier raised event is compared
                                // against itself, so its gap is zero and no pause follows.
                                DateTime olddatetime = olderev != null ? olderev.Timestamp : newerev.Timestamp;
                                DateTime newdatetime = newerev.Timestamp;
                                TimeSpan diff = newdatetime.Subtract(olddatetime);
                                // Halving the tick difference gives double speed. An 800 ms gap
                                // pauses 400 ms, a 3000 ms gap halves to 1500 ms and is capped at
                                // 1000 ms, and a zero or negative gap gives no pause.
                                intervalspan = new TimeSpan(diff.Ticks / 2);

                                if(intervalspan.TotalMilliseconds > 0 && intervalspan.TotalMilliseconds <= 1000)
                                    System.Threading.Thread.Sleep((int)intervalspan.TotalMilliseconds);
                                else if(intervalspan.TotalMilliseconds > 1000)
                                    System.Threading.Thread.Sleep(1000);
                                olderev = newerev;
                            }
                        }
                    }
                    
                    counter++;
                }
                // Removes exactly the events walked over. Any exception in the loop skips this
                // removal, and the empty catch leaves the whole list for the next pass.
                lock (eventstoreplay)
                    eventstoreplay.RemoveRange(0, counter);
            }
            catch (Exception)
            { }
        }

        public override void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            base.OnReplayEvent(sender, e);
        }
    }

    /// <summary>
    /// Unlike the other plugins, it removes the events from the stored list before raising any of
    /// them, so a handler exception does not cause them to be raised again.
    /// </summary>
    public class HeatmapDisplay : ReplayerPlugin
    {
        public HeatmapDisplay()
        {}

        public override void Replay()
        {
            List<ApplicationEvent> copyofevents = new List<ApplicationEvent>();
            // Copying and removing happen under one lock, so events that the receive thread adds
            // after the copy stay in the list.
            lock (EventQueue.Instance.getStoredEvents())
            {
                foreach(ApplicationEvent ev in EventQueue.Instance.getStoredEvents())
                    copyofevents.Add(ev);
                //so that the list won't be fired again
                EventQueue.Instance.getStoredEvents().RemoveRange(0, copyofevents.Count);
            }
            int counter = 0;

            List<string> data = new List<string>();
            if(copyofevents.Count > 0)
            {
                // If the first message contains '^', its text after the first '^' and then after
                // the first '#' is split on '|'. For example, "x^y#a&1|b&2" gives "a&1" and "b&2".
                // The other copied events follow them. If no '#' follows the '^', indexing throws
                // IndexOutOfRangeException.
                if(copyofevents[0].Message.Contains("^"))
                {
                    string[] splitted = copyofevents[0].Message.Split('^');
                    string startupdata = splitted[1];
                    string[] startingmessagesplit = startupdata.Split('#');
                    string st = startingmessagesplit[1];
                    string[] messages = st.Split('|');

                    foreach(string s in messages)
                    {
                        data.Add(s);
                    }
                    //for heatmapdisplay this event has not be replayed
                    if(copyofevents.Count > 0)
                        copyofevents.RemoveAt(0);
                }
                // The remaining events contribute their raw Message text, which is parsed again
                // below rather than reused.
                while(counter < copyofevents.Count)
                {
                    //for heatmapdisplay only
                    data.Add(copyofevents[counter].Message);
                    counter++;
                }
            }

            for(int i = 0; i < data.Count; i++)
            {   
                // Empty pieces, such as the one a trailing '|' in a summary produces, are skipped.
                if(data[i] != "")
                {
                    ReplayEventArgs replayingEventArgs = new ReplayEventArgs();

                    // A piece that cannot be parsed throws out of Replay into Replayer's catch.
                    // The events already raised stay raised, and the rest are not raised because
                    // they were already removed. A plain Message with no '&' gives its whole text
                    // as the sender name.
                    ApplicationEvent replayedEvent = DISCOFramework.Instance.FormingDiscoEventFromMetaData(data[i], false);
                    // Each event gets its sender name from its own piece, taken before its first
                    // '&'. In the example above, the events get "a" and "b".
                    replayedEvent.SenderName = data[i].Split('&')[0];
                    replayingEventArgs.ReceivedEvent = replayedEvent;
                    
                    OnReplayEvent(this, replayingEventArgs);
                }

            }
        }

        public override void OnReplayEvent(object sender, ReplayEventArgs e)
        {
            base.OnReplayEvent(sender, e);
        }
    }
}
