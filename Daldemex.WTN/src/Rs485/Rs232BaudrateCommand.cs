/*
 * Wraps the RS232 baud-rate command, a one-byte payload holding a Baudrate value at offset 0, with
 * the setter bounding what may be written.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class Rs232BaudrateCommand : Rs485Command
    {
        private enum Index
        {
            Baudrate = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        public Baudrate Baudrate
        {
            get
            {
                // Reading does not apply the range check, so a parsed byte above 55 still comes
                // back cast to Baudrate.
                return (Baudrate)_data[DataIndex + (int)Index.Baudrate];
            }
            set
            {
                // Values above 55 are rejected before the buffer is touched, so the stored byte
                // stays unchanged. The parameter constructor throws the same way.
                if ((byte)value > 55)
                {
                    throw new ArgumentException(); // Out of range
                }
                _data[DataIndex + (int)Index.Baudrate] = (byte)value;
            }
        }

        public Rs232BaudrateCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.RS232_BAUD_RATE;
        }

        public Rs232BaudrateCommand(byte addr, Baudrate baudrate)
            : base(addr, CommandId.RS232_BAUD_RATE)
        {
            this.Baudrate = baudrate;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", Baudrate: {0}", Baudrate);
        }
    }
}
