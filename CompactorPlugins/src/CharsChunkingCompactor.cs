using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiscoFramework;

namespace CompactorPlugins
{
    /// <summary>
    /// Merges a run of typed-character events into one "ChunkedMessage" event whose text is the
    /// rebuilt string.
    /// </summary>
    public class CharsChunkingCompactor : ChunkingCompactor
    {
        public CharsChunkingCompactor(int startTime, int endTime)
        {
            this.Events = EventQueue.Instance;
            this.Timeline = new TimeLine(startTime, endTime);
        }

        public override Event Chunk(List<Event> events)
        {
            Event chunkedEvent = new Event();

            StringBuilder sbBrain = new StringBuilder();
            try
            {
                foreach (Event ev in events)
                {
                    // Data2 carries the caret index and Data1 the typed text; a non-numeric Data2
                    // throws and ends the loop, keeping only the text built so far.
                    ApplicationEvent applicationEvents = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(ev.Message, false);
                    int index = int.Parse(applicationEvents.Data2);

                    if (applicationEvents.MessageTypeTag.Contains("backspace"))
                    {
                        // Backspace
                        sbBrain.Remove(index, sbBrain.Length - index);
                    }
                    else if (index >= sbBrain.Length)
                    {
                        // Append
                        sbBrain.Append(applicationEvents.Data1);
                    }
                    else
                    {
                        // Insert
                        sbBrain.Insert(index, applicationEvents.Data1);
                    }
                }
            }
            catch (Exception)
            {
            }

            ApplicationEvent chunkedEven = new ApplicationEvent();
            chunkedEven.MessageTypeTag = "ChunkedMessage";
            chunkedEven.Timestamp = DateTime.Now;
            chunkedEven.Data1 = sbBrain.ToString();
            chunkedEvent.Message = chunkedEven.ToString();
            sbBrain.Remove(0, sbBrain.Length);

            // Sender, sequence number and receive time come from the first event, so the list must
            // not be empty or this throws.
            chunkedEvent.SenderName = events[0].SenderName;
            chunkedEvent.SenderIP = events[0].SenderIP;
            chunkedEvent.SequenceNumber = events[0].SequenceNumber;
            chunkedEvent.EventReceivedTime = events[0].EventReceivedTime;

            return chunkedEvent;
        }
    }
}
