/*
 * Replays drawing events onto one bitmap that is kept across calls, and returns the picture as a
 * single aggregate event. The four-argument constructor creates a white canvas with its drawing
 * surface, the event queue and the timeline, and AggregateToState relies on that canvas. Each call
 * decodes every event and draws a blue line for each one tagged DrawingSketch. It then encodes the
 * whole bitmap as base64 PNG, so lines drawn in earlier calls remain in later results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using DiscoFramework;
using System.IO;

namespace CompactorPlugins
{
    public class BitMapCompactor : DiscoFramework.AggregateToStateCompactor
    {
        /// <summary>
        /// Lives as long as the compactor does, so each call draws over everything drawn before.
        /// </summary>
        private Bitmap bitmap;
        private Graphics g;

        public BitMapCompactor()
        { }

        public BitMapCompactor(int width, int height, int startTime, int endTime)
        {
            this.Events = EventQueue.Instance;
            bitmap = new Bitmap(width, height);
            g = Graphics.FromImage(bitmap);
            g.Clear(Color.White);
            this.Timeline = new TimeLine(startTime, endTime);
        }

        public override Event AggregateToState(List<Event> events)
        {
            ApplicationEvent ev = new ApplicationEvent();
            Event aggregateEvent = new Event();  
 
            try
            {
                foreach (Event e in events)
                {
                    ev = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(e.Message, false);

                    if (ev.MessageTypeTag.Contains("DrawingSketch"))
                    {
                        // Data1 to Data4 are start x, start y, end x and end y. A non-numeric
                        // value throws, and the catch then returns an event with no fields set,
                        // though lines already drawn stay on the bitmap.
                        int xStartingPosition = System.Convert.ToInt32(ev.Data1);
                        int yStartingPosition = System.Convert.ToInt32(ev.Data2);
                        int xEndingPosition = System.Convert.ToInt32(ev.Data3);
                        int yEndingPosition = System.Convert.ToInt32(ev.Data4);
                        using (Pen pen = new Pen(Color.Blue))
                            g.DrawLine(pen, xStartingPosition, yStartingPosition, xEndingPosition, yEndingPosition);
                    }
                }
              

                bitmap.Save("foo.jpg");
                MemoryStream ms = new MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                byte[] byteImage = ms.ToArray();
                string imageBase64 = Convert.ToBase64String(byteImage);

                // Base64 text has no commas, so the message splits into exactly three comma
                // fields: the tag, the binary timestamp and the image.
                aggregateEvent.Message = "AggregateToState," + DateTime.Now.ToBinary() + "," + imageBase64;
                // Sender and sequence data come from the last event. With an empty list this
                // throws after Message is set, and the caught exception leaves these fields unset.
                aggregateEvent.SenderIP = events[events.Count - 1].SenderIP;
                aggregateEvent.SenderName = events[events.Count - 1].SenderName;
                aggregateEvent.EventReceivedTime = events[events.Count - 1].EventReceivedTime;
                aggregateEvent.SequenceNumber = events[events.Count - 1].SequenceNumber;
                aggregateEvent.Timestamp = DateTime.Now;
           
            }
            catch (Exception)
            {
            }

         
            return aggregateEvent;
            
        }

    }
}
