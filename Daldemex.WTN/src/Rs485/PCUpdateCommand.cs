/*
 * Wraps the PC update command, a one-byte payload holding a SerialBaudrate value at offset 0. One
 * constructor parses existing bytes and sets the PC_UPDATE id, and the other writes the rate.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class PCUpdateCommand : Rs485Command
    {
        private enum Index
        {
            Serial = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        public SerialBaudrate Serial
        {
            get
            {
                // The raw byte is cast without checking, so bytes with no named SerialBaudrate
                // member come back as numeric enum values.
                return (SerialBaudrate)_data[DataIndex + (int)Index.Serial];
            }
            set
            {
                _data[DataIndex + (int)Index.Serial] = (byte)value;
            }
        }

        public PCUpdateCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.PC_UPDATE;
        }

        public PCUpdateCommand(byte addr, SerialBaudrate serial)
            : base(addr, CommandId.PC_UPDATE)
        {
            this.Serial = serial;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", Serial: {0}", Serial);
        }
    }
}
