/*
 * Wraps the pulse-hold-detected command. Byte 0 packs a seven-bit timing device with a
 * terminal-type flag in bit 7, byte 1 holds the channel and byte 2 the pulse-hold state, all read
 * and written in place in the base buffer. The two bit-field setters each clear only their own
 * bits before merging, so TimingDevice and TerminalType can be set in either order. The byte-array
 * constructor parses existing data and forces the command id, while the parameter constructor
 * fills every field.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class PulseHoldDetectedCommand : Rs485Command
    {
        private enum Index
        {
            Terminal = 0,
            Channel = 1,
            PulseHoldState = 2,
            Rfu = 3,
        }

        protected override int PayloadSize
        {
            // Five bytes: the three used fields plus offsets 3 and 4, which have no accessors.
            get { return 5; }
        }

        /// <summary>
        /// TimingDevice is stored in bits 0-6
        /// </summary>
        public byte TimingDevice
        {
            get
            {
                return (byte)(_data[DataIndex] & 0x7F);
            }
            set
            {
                // Keeps only the terminal-type bit, then ORs in the low seven bits of the value;
                // 0x85 stores as 0x05.
                _data[DataIndex] = (byte)(_data[DataIndex] & 0x80);
                _data[DataIndex] = (byte)(_data[DataIndex] | (value & 0x7F));
            }
        }

        /// <summary>
        /// TerminalType is stored in bit 7
        /// </summary>
        public byte TerminalType
        {
            get
            {
                // Returns the flag unshifted, so it reads as 0 or 0x80, never 1.
                return (byte)(_data[DataIndex] & 0x80);
            }
            set
            {
                // Only bit 7 of the value is kept: passing 0x80 sets the flag, and passing 1
                // stores 0.
                _data[DataIndex] = (byte)(_data[DataIndex] & 0x7F);
                _data[DataIndex] = (byte)(_data[DataIndex] | (value & 0x80));
            }
        }

        public byte Channel
        {
            get
            {
                return _data[DataIndex + (int)Index.Channel];
            }
            set
            {
                _data[DataIndex + (int)Index.Channel] = value;
            }
        }

        public byte PulseHoldState
        {
            get
            {
                return _data[DataIndex + (int)Index.PulseHoldState];
            }
            set
            {
                _data[DataIndex + (int)Index.PulseHoldState] = value;
            }
        }

        public PulseHoldDetectedCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.PULSE_HOLD_DETECTED;
        }

        public PulseHoldDetectedCommand(byte addr, byte timingDevice, byte terminalType, byte channel, byte pulseHoldState)
            : base(addr, CommandId.PULSE_HOLD_DETECTED)
        {
            TimingDevice = timingDevice;
            TerminalType = terminalType;
            Channel = channel;
            PulseHoldState = pulseHoldState;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format("TimingDevice: {0}, TerminalType: {1}, Channel: {2}, PulseHoldState: {3}", TimingDevice, TerminalType, Channel, PulseHoldState);
        }
    }
}
