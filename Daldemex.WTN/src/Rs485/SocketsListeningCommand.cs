/*
 * Wraps the sockets-listening command, whose four-byte payload is a 32-bit socket mask at offset
 * 0, written and read with BitConverter.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class SocketsListeningCommand : Rs485Command
    {
        private enum Index
        {
            SocketsMask = 0,
        }

        protected override int PayloadSize
        {
            get { return 4; }
        }

        public uint SocketsMask
        {
            get
            {
                return BitConverter.ToUInt32(_data, DataIndex + (int)Index.SocketsMask);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.SocketsMask, 4);
            }
        }

        public SocketsListeningCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.SOCKETS_LISTENING;
        }

        public SocketsListeningCommand(byte addr, uint socketsMask)
            : base(addr, CommandId.SOCKETS_LISTENING)
        {
            SocketsMask = socketsMask;
        }

        public override string ToString()
        {
            // x4 pads to at least four lowercase hex digits: 0x1F prints as 001f, while masks
            // above 0xFFFF print all their digits.
            return base.ToString() + string.Format(", SocketsMask: {0:x4}", SocketsMask);
        }
    }
}
