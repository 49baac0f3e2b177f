/*
 * Carries an event with a bitmap, a type tag and up to five text fields, and writes the same
 * comma-separated line as ApplicationEvent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DiscoFramework
{
    //Create a class called bitmapEvent that inherits Event.
    public class BitMapEvent : Event
    {
        private String _data1, _data2, _data3, _data4, _data5;
        private string _messageTypeTag;
        /// <summary>
        /// Kept apart from the text fields; ToString never includes it.
        /// </summary>
        private Bitmap _bitmap;

        public BitMapEvent()
        {
            this.Data1 = null;
            this.Data2 = null;
            this.Data3 = null;
            this.Data4 = null;
            this.Data5 = null;
            // -1 marks no sequence number, so ToString writes the timestamp in its place.
            this.SequenceNumber = -1;
            this.MessageTypeTag = null;
        }

        //Have a Data and a sequence member
        //Override the toString to give a CSV formatted string.
        public Bitmap BitMapImage
        {
            get { return _bitmap; }
            set { _bitmap = value; }
        }

        public String Data1
        {
            get { return _data1; }
            set { _data1 = value; }
        }
        public String Data2
        {
            get { return _data2; }
            set { _data2 = value; }
        }
        public String Data3
        {
            get { return _data3; }
            set { _data3 = value; }
        }
        public String Data4
        {
            get { return _data4; }
            set { _data4 = value; }
        }
        public String Data5
        {
            get { return _data5; }
            set { _data5 = value; }
        }

        public string MessageTypeTag
        {
            get { return _messageTypeTag; }
            set { _messageTypeTag = value; }
        }

        public override String ToString()
        {
            // Timestamp is parsed first in every case, so it must be set even when a sequence
            // number is; a null tag leaves the line starting with a comma.
            String result = this.MessageTypeTag + "," + this.Timestamp.ToBinary();

            if (this.SequenceNumber != -1)
            {
                result = this.MessageTypeTag + "," + this.SequenceNumber;
            }
            // Null fields are skipped rather than left empty: tag "B", no sequence number and only
            // Data2 "x" give B, then the timestamp's ToBinary value, then x, joined by commas.
            if (this.Data1 != null)
            {
                result += "," + this.Data1;
            }
            if (this.Data2 != null)
            {
                result += "," + this.Data2;
            }
            if (this.Data3 != null)
            {
                result += "," + this.Data3;
            }
            if (this.Data4 != null)
            {
                result += "," + this.Data4;
            }
            if (this.Data5 != null)
            {
                result += "," + this.Data5;
            }

            return result;
        }
    }
}
