/*
 * Wraps an external-sync command whose payload holds a five-bit channel in byte 0 and a 64-bit
 * date-time in bytes 1 to 8, read and written in place in the base buffer at DataIndex. The
 * byte-array constructor reinterprets existing data and then stamps the EXTSYNC id. The parameter
 * constructor writes channel and time through the setters.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class ExternalSyncCommand : Rs485Command
    {
        private enum Index
        {
            Channel = 0,
            DateTime = 1
        }

        /// <summary>
        /// Nine bytes: one channel byte plus the eight-byte date-time.
        /// </summary>
        protected override int PayloadSize
        {
            get { return 9; }
        }

        public byte Channel
        {
            get
            {
                // Masks off bits 5-7 so only the channel remains.
                return (byte)(_data[DataIndex] & 0x1F);
            }
            set
            {
                // Only five bits are kept, so channel 33 is stored as 1.
                _data[DataIndex] = (byte)((_data[DataIndex] & ~0x1F) | (value & 0x1F));
            }
        }

        public long DateTime
        {
            get
            {
                // BitConverter uses the host byte order, so the eight bytes are little-endian on
                // little-endian hosts.
                return BitConverter.ToInt64(_data, DataIndex + (int)Index.DateTime);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DateTime, 8);
            }
        }

        public ExternalSyncCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.EXTSYNC;
        }

        public ExternalSyncCommand(byte addr, byte channel, long dateTime)
            : base(addr, CommandId.EXTSYNC)
        {
            Channel = channel;
            DateTime = dateTime;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("channel:");
            stringBuilder.Append(Channel);
            stringBuilder.Append(" date time:");
            stringBuilder.Append(DateTime);
            return stringBuilder.ToString();
        }
    }
}
