using System;
using System.IO;
using System.Net;

namespace DiscoFramework
{
    /// <summary>
    /// One command between a client and the server. This file is compiled into the server and the
    /// client framework alike, so both ends write and read a command in the same way: field for
    /// field, every text length-prefixed, so that MetaData may hold any character.
    /// </summary>
    public class Command
    {
        private CommandType _commandType;
        private IPAddress _target;
        private IPAddress _senderIP;
        private string _senderName;
        private string _metaData;
        private DateTime _timeStamp;

        public Command(CommandType type, IPAddress target)
            : this(type, target, null)
        {
        }

        public Command(CommandType type, IPAddress target, string metaData)
        {
            CommandType = type;
            Target = target;
            MetaData = metaData;
            TimeStamp = DateTime.Now;
        }

        public CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        public IPAddress Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public IPAddress SenderIP
        {
            get { return _senderIP; }
            set { _senderIP = value; }
        }

        public string SenderName
        {
            get { return _senderName; }
            set { _senderName = value; }
        }

        public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        /// <summary>
        /// Writes the command to the stream with a single Write, so that a caller holding a lock
        /// around it never interleaves two commands.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.Write((int)CommandType);
            WriteText(writer, Target == null ? null : Target.ToString());
            WriteText(writer, SenderIP == null ? null : SenderIP.ToString());
            WriteText(writer, SenderName);
            WriteText(writer, MetaData);
            writer.Write(TimeStamp.ToBinary());
            writer.Flush();
            stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads the next command from the stream; null when the stream has ended or broken.
        /// </summary>
        public static Command ReadFrom(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            try
            {
                CommandType type = (CommandType)reader.ReadInt32();
                string target = ReadText(reader);
                string senderIP = ReadText(reader);
                Command cmd = new Command(type, target == null ? null : IPAddress.Parse(target));
                cmd.SenderIP = senderIP == null ? null : IPAddress.Parse(senderIP);
                cmd.SenderName = ReadText(reader);
                cmd.MetaData = ReadText(reader);
                cmd.TimeStamp = DateTime.FromBinary(reader.ReadInt64());
                return cmd;
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text != null);
            if (text != null)
                writer.Write(text);
        }

        private static string ReadText(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }
    }
}
