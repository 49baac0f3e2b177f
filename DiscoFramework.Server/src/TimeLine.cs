namespace DiscoFramework
{
    /// <summary>
    /// A start and end pair, in the units the caller passes; nothing checks that Start is not after
    /// End.
    /// </summary>
    public class TimeLine
    {
        private int _Start, _End;
        /// <summary>
        /// Default constructor to set the Start and End times to 0
        /// </summary>
        public TimeLine()
        {
            Start = 0;
            End = 0;
        }
        /// <summary>
        /// Constructor to be used when specifying the Start and End times
        /// </summary>
        /// <param name="sTime">Start time</param>
        /// <param name="eTime">End time </param>
        public TimeLine(int sTime, int eTime)
        {
            Start = sTime;
            End = eTime;
        }
        public int Start { get { return _Start; } set { _Start = value; } }
        public int End { get { return _End; } set { _End = value; } }
    }	
}
