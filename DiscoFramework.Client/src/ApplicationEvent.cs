/*
 * Holds one received or replayed event as plain text fields: a type tag, a timestamp, an optional
 * sequence number, up to ten string data values, the sender's name and address, and the local
 * receive time. The constructor marks every optional field as absent, and whoever builds the event
 * fills the rest through the properties. ToString turns the tag, timestamp, sequence number and
 * data back into one comma-separated line. Message keeps the raw text the event was built from,
 * and ToString does not write it.
 */
using System;
using System.Net;

namespace DiscoFramework
{
    
    /// <summary>
    /// A mutable record with no checks in any setter. On the receive path, NetworkEndPoint sets
    /// Message, EventReceivedTime and the sender fields after the parsing step has built the rest.
    /// </summary>
    public class ApplicationEvent
    {
        //Sender IP address
        IPAddress ipadd;
        
        //Sender computer name
        string _sName;
        
        //Sequence Number for Replaying
        int _sequenceNumber;
        
        //Type of the message: Void, Point, 2DPoint etc..
        string _message;
        
        //Received time at the user level    
        DateTime _eventReceivedTime;
        
        //Data
        string _data1;
        
        //Data
        string _data2;
        
        //Data
        string _data3;
        
        //Data
        string _data4;
        
        //Data
        string _data5;
        
        //Data
        string _data6;
        
        //Data
        string _data7;
        
        //Data
        string _data8;
        
        //Data
        string _data9;
        
        //Data
        string _data10;
        
        //Timestamp of the message
        DateTime _timeStamp;
        
        //Message type tag, e.g. void, 2DPointer
        string _messageTypeTag;
        
        /// <summary>
        /// Null marks a data slot as unused, so ToString leaves it out, and -1 marks a missing
        /// sequence number. Timestamp and EventReceivedTime are not set here, so they keep
        /// DateTime's default value.
        /// </summary>
        public ApplicationEvent()
        {
            // initialising the data to null
            Data1 = null;
            Data2 = null;
            Data3 = null;
            Data4 = null;
            Data5 = null;
            Data6 = null;
            Data7 = null;
            Data8 = null;
            Data9 = null;
            Data10 = null;
            //Sets sequence no to the default value -1
            SequenceNumber = -1;
            MessageTypeTag = null;
        }
        
        //Message string
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
        
        //Data properties used for setting the values of the data in string format
        public String Data1
        {
            get
            {
                return _data1;
            }
            set
            {
                _data1 = value;
            }
        }
        /// <summary>
        /// Data2 to Data10 work like Data1: a plain get and set, with null meaning the slot is
        /// absent.
        /// </summary>
        public String Data2
        {
            get
            {
                return _data2;
            }
            set
            {
                _data2 = value;
            }
        }
        public String Data3
        {
            get
            {
                return _data3;
            }
            set
            {
                _data3 = value;
            }
        }
        public String Data4
        {
            get
            {
                return _data4;
            }
            set
            {
                _data4 = value;
            }
        }
        public String Data5
        {
            get
            {
                return _data5;
            }
            set
            {
                _data5 = value;
            }
        }
        public String Data6
        {
            get
            {
                return _data6;
            }
            set
            {
                _data6 = value;
            }
        }
        public String Data7
        {
            get
            {
                return _data7;
            }
            set
            {
                _data7 = value;
            }
        }
        public String Data8
        {
            get
            {
                return _data8;
            }
            set
            {
                _data8 = value;
            }
        }
        public String Data9
        {
            get
            {
                return _data9;
            }
            set
            {
                _data9 = value;
            }
        }
        public String Data10
        {
            get
            {
                return _data10;
            }
            set
            {
                _data10 = value;
            }
        }
        // Timestamp
        public DateTime Timestamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                _timeStamp = value;
            }
        }
        
        //Message type tag, e.g. void, 2DPointer
        public string MessageTypeTag
        {
            get
            {
                return _messageTypeTag;
            }
            set
            {
                _messageTypeTag = value;
            }
        }
        
        /// <summary>
        /// -1 is the value ToString treats as no sequence number. Any other value, including 0 and
        /// negative numbers other than -1, is written out.
        /// </summary>
        public int SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            set
            {
                _sequenceNumber = value;
            }
        }
        
        /// <summary>
        /// Set to the local DateTime.Now when the receive path builds the event. Unlike Timestamp,
        /// it is never included in ToString.
        /// </summary>
        public DateTime EventReceivedTime
        {
            get
            {
                return _eventReceivedTime;
            }
            set
            {
                _eventReceivedTime = value;
            }
        }
        /// <summary>
        /// Null until set. Events rebuilt from a reconnection summary get only a SenderName, not an
        /// address.
        /// </summary>
        public IPAddress SenderIP
        {
            get
            {
                return ipadd;
            }
            set
            {
                ipadd = value;
            }
        }
        public string SenderName
        {
            get
            {
                return _sName;
            }
            set
            {
                _sName = value;
            }
        }
        /// <summary>
        /// Builds "tag,time[,sequence][,data...]", with the time written as DateTime.ToBinary,
        /// which DateTime.FromBinary reverses. Null slots are skipped rather than left empty, so a
        /// value's position in the line depends on which earlier slots are set. For example, Data1
        /// "3", Data2 null and Data3 "5" give the tail ",3,5", the same tail as Data1 "3" and Data2
        /// "5".
        /// </summary>
        public override string ToString()
        {
            // A null MessageTypeTag concatenates as an empty string, so the line then starts with
            // a comma.
            string message = MessageTypeTag + "," + Timestamp.ToBinary();
            
            // The prefix is rebuilt with the sequence number added at the end. For example, tag
            // "void" and sequence 7 give "void,T,7", where T is the binary time.
            if (SequenceNumber != -1)
            {
                message = MessageTypeTag + "," + Timestamp.ToBinary()+ "," + SequenceNumber;
            }
            if (Data1 != null)
                message += "," + Data1;
            if(Data2 != null)
                message += "," + Data2;
            if(Data3 != null)
                message += "," + Data3;
            if(Data4 != null)
                message += "," + Data4;
            if(Data5 != null)
                message += "," + Data5;
            if(Data6 != null)
                message += "," + Data6;
            if(Data7 != null)
                message += "," + Data7;
            if(Data8 != null)
                message += "," + Data8;
            if(Data9 != null)
                message += "," + Data9;
            if(Data10 != null)
                message += "," + Data10;
            return message;
        }
    }
}
