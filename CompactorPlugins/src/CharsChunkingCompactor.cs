/*
 * Rebuilds a text from a batch of edit events and returns it as one ChunkedMessage event. Each
 * event is decoded, with Data2 as a position and Data1 as the text to place there, and a backspace
 * event cuts everything from the position on. The builder is local, so each call starts from empty
 * text. Sender data is copied from the first event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiscoFramework;

namespace CompactorPlugins
{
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

            StringBuilder rebuiltText = new StringBuilder();
            try
            {
                foreach (Event ev in events)
                {
                    ApplicationEvent applicationEvents = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(ev.Message, false);
                    // A non-integer position throws, and the catch then keeps the text rebuilt so
                    // far and skips the remaining events.
                    int index = int.Parse(applicationEvents.Data2);

                    // Example on "abc": a backspace at 1 gives "a"; "d" at 5 is appended, giving
                    // "abcd" without padding; "x" at 1 is inserted, giving "axbc".
                    if (applicationEvents.MessageTypeTag.Contains("backspace"))
                    {
                        // Backspace
                        rebuiltText.Remove(index, rebuiltText.Length - index);
                    }
                    else if (index >= rebuiltText.Length)
                    {
                        // Append
                        rebuiltText.Append(applicationEvents.Data1);
                    }
                    else
                    {
                        // Insert
                        rebuiltText.Insert(index, applicationEvents.Data1);
                    }
                }
            }
            catch (Exception)
            {
            }

            ApplicationEvent chunkedApplicationEvent = new ApplicationEvent();
            chunkedApplicationEvent.MessageTypeTag = "ChunkedMessage";
            chunkedApplicationEvent.Timestamp = DateTime.Now;
            chunkedApplicationEvent.Data1 = rebuiltText.ToString();
            chunkedEvent.Message = chunkedApplicationEvent.ToString();
            rebuiltText.Remove(0, rebuiltText.Length);

            // This is outside the try, so an empty event list throws here; callers must pass at
            // least one event.
            chunkedEvent.SenderName = events[0].SenderName;
            chunkedEvent.SenderIP = events[0].SenderIP;
            chunkedEvent.SequenceNumber = events[0].SequenceNumber;
            chunkedEvent.EventReceivedTime = events[0].EventReceivedTime;

            return chunkedEvent;
        }
    }
}
