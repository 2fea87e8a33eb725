/*
 * Wraps the external-sync-started command, a one-byte payload whose low five bits hold the
 * channel.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class StartedExternalSyncCommand : Rs485Command
    {
        private enum Index
        {
            Channel = 0
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        public byte Channel
        {
            get
            {
                // Masks off bits 5-7 so only the channel is returned.
                return (byte)(_data[DataIndex] & 0x1F);
            }
            set
            {
                // Replaces bits 0-4 and keeps bits 5-7, so channel 40 stores as 8.
                _data[DataIndex] = (byte)((_data[DataIndex] & ~0x1F) | (value & 0x1F));
            }
        }

        public StartedExternalSyncCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.EXTSYNCSTARTED;
        }

        public StartedExternalSyncCommand(byte addr, byte channel)
            : base(addr, CommandId.EXTSYNCSTARTED)
        {
            Channel = channel;
        }

        public override string ToString()
        {
            // Shows only the channel, without the base class text.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("channel:");
            stringBuilder.Append(Channel);
            return stringBuilder.ToString();
        }
    }
}
