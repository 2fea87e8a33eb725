/*
 * Wraps the start-external-sync command. Byte 0 holds a five-bit channel, byte 1 a timeout byte
 * and bytes 2 to 9 a 64-bit date-time, all accessed in place in the base buffer. The parameter
 * constructor fills all three through the setters, and the byte-array constructor parses existing
 * data and forces the STARTEXTSYNC id.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class StartExternalSyncCommand : Rs485Command
    {
        private enum Index
        {
            Channel = 0,
            Timeout = 1,
            DateTime = 2
        }

        protected override int PayloadSize
        {
            // Ten bytes: channel, timeout, then eight for the date-time.
            get { return 10; }
        }

        public byte Channel
        {
            get
            {
                // Reads byte 0 directly, which is the Channel offset; bits 5-7 are ignored.
                return (byte)(_data[DataIndex] & 0x1F);
            }
            set
            {
                // A five-bit channel; the upper bits are kept.
                _data[DataIndex] = (byte)((_data[DataIndex] & ~0x1F) | (value & 0x1F));
            }
        }

        /// <summary>
        /// Time to wait prior to doing external sync
        /// </summary>
        public byte Timeout
        {
            get
            {
                return _data[DataIndex + (int)Index.Timeout];
            }
            set
            {
                // A full byte with no masking, so timeouts range from 0 to 255.
                _data[DataIndex + (int)Index.Timeout] = value;
            }
        }

        /// <summary>
        /// Milliseconds since Jan 1 1970 - UTC
        /// </summary>
        public long DateTime
        {
            get
            {
                // Eight bytes from offset 2, in host byte order.
                return BitConverter.ToInt64(_data, DataIndex + (int)Index.DateTime);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DateTime, 8);
            }
        }

        public StartExternalSyncCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.STARTEXTSYNC;
        }

        public StartExternalSyncCommand(byte addr, byte channel, byte timeout, long dateTime)
            : base(addr, CommandId.STARTEXTSYNC)
        {
            Channel = channel;
            Timeout = timeout;
            DateTime = dateTime;
        }

        public override string ToString()
        {
            // The text omits the base class output and shows only the three fields.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("channel:");
            stringBuilder.Append(Channel);
            stringBuilder.Append(" timeout:");
            stringBuilder.Append(Timeout);
            stringBuilder.Append(" date time:");
            stringBuilder.Append(DateTime);
            return stringBuilder.ToString();
        }
    }
}
