/*
 * Base for replayer plugins, holding a settable event queue and time line, an empty overridable
 * Replay, and a ReplayEvent raised through OnReplayEvent.
 */
using System;

namespace DiscoFramework
{
    public abstract class ReplayerPluginAbstractClass
    {
        private EventQueue _evnts;
        public EventQueue Events
        {
            get { return _evnts; }
            set { _evnts = value; }
        }
        public virtual void Replay() { }

        public event ReplayEventHandler ReplayEvent;

        public virtual void OnReplayEvent(Object sender, ReplayEventArgs e)
        {
            // Skips raising when nothing has subscribed, since invoking a null delegate throws.
            if (ReplayEvent != null)
            {
                ReplayEvent(sender, e);
            }
        }

        private TimeLine _timeframe;
        public TimeLine TimeFrame
        {
            get { return _timeframe; }
            set { _timeframe = value; }
        }
    }
}
