/*
 * Wraps the RF power command, a one-byte payload holding an RFPower value at offset 0. It is built
 * either from existing bytes, with the RF_POWER id forced, or from an address and a power level.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class RFPowerCommand : Rs485Command
    {
        private enum Index
        {
            Power = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        public RFPower Power
        {
            get
            {
                // Unchecked cast, so any byte reads back as an RFPower, named or not.
                return (RFPower)_data[DataIndex + (int)Index.Power];
            }
            set
            {
                _data[DataIndex + (int)Index.Power] = (byte)value;
            }
        }

        public RFPowerCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.RF_POWER;
        }

        public RFPowerCommand(byte addr, RFPower power)
            : base(addr, CommandId.RF_POWER)
        {
            Power = power;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", Power: {0}", Power);
        }
    }
}
