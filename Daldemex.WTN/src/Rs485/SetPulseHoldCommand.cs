/*
 * Wraps the set-pulse-hold command, a three-byte payload. Byte 0 packs a six-bit timing channel
 * with a signal-direction flag in bit 7, and bytes 1 and 2 hold a 16-bit threshold. The channel
 * and signal setters clear only their own bits, so either can be written first without losing the
 * other. The parameter constructor writes all three fields, and the byte-array one parses existing
 * data and forces the PULSE_HOLD id.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class SetPulseHoldCommand : Rs485Command
    {
        public enum SignalDir : byte
        {
            Low = 0,
            High = 1
        }

        private enum Index
        {
            TimingChannel = 0,
            Threshold = 1,
        }

        protected override int PayloadSize
        {
            get { return 3; }
        }

        /// <summary>
        /// TimingChannel is stored in bits 0-5
        /// Bit 6 is RFU
        /// </summary>
        public byte TimingChannel
        {
            get
            {
                return (byte)(_data[DataIndex] & 0x3F);
            }
            set
            {
                // Keeps bits 6 and 7, so the signal flag survives; channel 0x45 stores as 0x05.
                _data[DataIndex] = (byte)(_data[DataIndex] & 0xC0);
                _data[DataIndex] = (byte)(_data[DataIndex] | (value & 0x3F));
            }
        }

        /// <summary>
        /// Signal direction that is stored in bit 7, i.e 0x80 mask
        /// </summary>
        public SignalDir Signal
        {
            get
            {
                // Shifts bit 7 down so the result is 0 for Low and 1 for High.
                return (SignalDir)((_data[DataIndex] & 0x80) >> 7);
            }
            set
            {
                // Clears the flag first; only High sets it again, so any other value, named or
                // not, stores Low.
                _data[DataIndex] = (byte)(_data[DataIndex] & 0x7F);
                switch (value)
                {
                    case SignalDir.High:
                        _data[DataIndex] = (byte)(_data[DataIndex] | 0x80);
                        break;

                    default:
                        // Do nothing, signal is already low
                        break;
                }
            }
        }

        public UInt16 Threshold
        {
            get
            {
                return BitConverter.ToUInt16(_data, DataIndex + (int)Index.Threshold);
            }
            set
            {
                // Writes two bytes at offset 1 in host byte order through BitConverter.
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Threshold, 2);
            }
        }

        public SetPulseHoldCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.PULSE_HOLD;
        }

        public SetPulseHoldCommand(byte addr, byte timingChannel, SignalDir signal, UInt16 threshold)
            : base(addr, CommandId.PULSE_HOLD)
        {
            TimingChannel = timingChannel;
            Signal = signal;
            Threshold = threshold;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", TimingChannel: {0}, Signal: {1}, Threshold: {2}", TimingChannel, Signal, Threshold);
        }

    }
}
