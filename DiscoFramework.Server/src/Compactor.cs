namespace DiscoFramework
{
    /// <summary>
    /// The abstract class defining what a compactor is
    /// </summary>
    public abstract class Compactor
    {
        /// <summary>
        /// Timeline holds the start and end times given to a compactor, and Events points at the
        /// queue it trims; neither is checked here.
        /// </summary>
        public TimeLine _timeline;
        private EventQueue _evnts;
        public TimeLine Timeline { get { return _timeline; } set { _timeline = value; } }
        public EventQueue Events { get { return _evnts; } set { _evnts = value; } }
        /// <summary>
        /// This function when overridden defines the compacting policy that the compactor will use
        /// </summary>
        public virtual void Compact()
        { }
    }
}
