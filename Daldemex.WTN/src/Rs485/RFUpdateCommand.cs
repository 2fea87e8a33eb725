/*
 * Wraps the RF update command, whose one-byte payload is an OnOff value at offset 0. Parsing
 * existing bytes forces the RF_UPDATE id, while the address form writes the flag.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class RFUpdateCommand : Rs485Command
    {
        private enum Index
        {
            On = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        public OnOff On
        {
            get
            {
                // Any stored byte is cast to OnOff without validation.
                return (OnOff)_data[DataIndex + (int)Index.On];
            }
            set
            {
                _data[DataIndex + (int)Index.On] = (byte)value;
            }
        }

        public RFUpdateCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.RF_UPDATE;
        }

        public RFUpdateCommand(byte addr, OnOff on)
            : base(addr, CommandId.RF_UPDATE)
        {
            On = on;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", On: {0}", On);
        }
    }
}
