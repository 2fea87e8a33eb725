/*
 * Wraps the set-radio-channel command, a one-byte payload holding a RadioChannel value at offset
 * 0. Parsing existing bytes forces the SET_RADIO_CHANNEL id after the base constructor runs, and
 * the parameter form writes the channel through the property.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class SetRadioChannelCommand : Rs485Command
    {
        private enum Index
        {
            Value = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Radio channel
        /// </summary>
        public RadioChannel Value
        {
            get
            {
                // Any stored byte is cast to RadioChannel without a range check.
                return (RadioChannel)_data[DataIndex + (int)Index.Value];
            }
            set
            {
                // Only the enum's underlying byte is written, and it replaces the whole payload
                // byte.
                _data[DataIndex + (int)Index.Value] = (byte)value;
            }
        }

        /// <summary>
        /// Construct from byte array
        /// </summary>
        /// <param name="cmdData"></param>
        public SetRadioChannelCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.SET_RADIO_CHANNEL;
        }

        /// <summary>
        /// Construct from parameters
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="value"></param>
        public SetRadioChannelCommand(byte addr, RadioChannel value)
            : base(addr, CommandId.SET_RADIO_CHANNEL)
        {
            Value = value;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", Value: {0}", Value);
        }
    }
}
