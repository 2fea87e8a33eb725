/*
 * Wraps the show-mask command: a fixed 17-byte header, then an ASCII text of TextLength bytes,
 * then ASCII additional data running up to the checksum position. The header packs mask type and
 * version into byte 0, a 32-bit socket mask into bytes 1 to 4, and a 13-bit mask number with a
 * 3-bit sequence number into bytes 5 and 6. Three 16-bit signed values, comma shift with text
 * style, a 16-bit increment and a six-bit text length follow. Text and AdditionalData both take
 * their position and size from TextLength, so it must be set before either. Every accessor reads
 * or writes the base buffer in place.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class ShowMaskCommand : Rs485Command
    {
        private enum Index
        {
            VersionNumberMaskType = 0, // MaskType in bits 4-7, version number in bits 0-3
            Sockets = 1, // 4 bytes, bit mask
            MaskNumber = 5, // Mask number in bits 0-12, sequence number in 13-15
            SequenceNumber = 6, // Mask number in bits 0-12, sequence number in 13-15
            Maximum = 7, // 2 bytes
            Minimum = 9, // 2 bytes OBS not used anymore
            InitialValue = 11, // 2 bytes
            CommaShiftTextStyle = 13,
            Increment = 14,
            TextLength = 16,
            Text = 17
        }

        protected override int PayloadSize
        {
            // Covers offsets 0 to 16; the variable text and additional data start at offset 17.
            get { return 17; /*Excluding result text*/}
        }

        /// <summary>
        /// MaskType in bits 4-7
        /// </summary>
        public byte MaskType
        {
            get
            {
                // Takes the high nibble of byte 0; 0x3A gives mask type 3.
                return (byte)((_data[DataIndex + (int)Index.VersionNumberMaskType] & 0xf0) >> 4);
            }
            set
            {
                value &= 0x0f;
                value <<= 4;
                // Shares its byte with VersionNumber, whose bits are kept.
                _data[DataIndex + (int)Index.VersionNumberMaskType] = (byte)((_data[DataIndex + (int)Index.VersionNumberMaskType] & ~0xf0) | (value & 0xf0));
            }
        }

        /// <summary>
        /// Version number in bits 0-3. 
        /// </summary>
        public byte VersionNumber
        {
            get
            {
                return (byte)(_data[DataIndex + (int)Index.VersionNumberMaskType] & 0x0f);
            }
            set
            {
                _data[DataIndex + (int)Index.VersionNumberMaskType] = (byte)((_data[DataIndex + (int)Index.VersionNumberMaskType] & ~0x0f) | (value & 0x0f));
            }
        }

        public uint Sockets
        {
            get
            {
                return BitConverter.ToUInt32(_data, DataIndex + (int)Index.Sockets);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Sockets, 4);
            }
        }

        /// <summary>
        /// Sequence number in bits 13-15
        /// </summary>
        public byte SequenceNumber
        {
            get
            {
                return (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0xE0) >> 5);
            }
            set
            {
                value &= 0x07;
                value <<= 5;
                _data[DataIndex + (int)Index.SequenceNumber] = (byte)((_data[DataIndex + (int)Index.SequenceNumber] & ~0xE0) | (value & 0xE0));
            }
        }

        /// <summary>
        /// Mask number in bits 0-12
        /// </summary>
        public UInt16 MaskNumber
        {
            get
            {
                // Drops the top three bits, which belong to the sequence number held in byte 6.
                UInt16 temp = BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber);
                temp &= 0x1FFF;
                return temp;
            }
            set
            {
                value &= 0x1FFF;
                // Preserves the sequence bits already in byte 6, so SequenceNumber and MaskNumber
                // may be set in either order.
                UInt16 temp = _data[DataIndex + (int)Index.SequenceNumber];
                temp <<= 8;
                temp &= 0xE000;
                value |= temp;
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, 2);
            }
        }

        public Int16 Maximum
        {
            get
            {
                // Signed 16-bit values use host byte order through BitConverter, like the other
                // multi-byte fields.
                return BitConverter.ToInt16(_data, DataIndex + (int)Index.Maximum);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Maximum, 2);
            }
        }

        /// <summary>
        /// OBS! Not used anymore! 
        /// </summary>
        public Int16 Minimum
        {
            get
            {
                return BitConverter.ToInt16(_data, DataIndex + (int)Index.Minimum);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Minimum, 2);
            }
        }

        public Int16 InitialValue
        {
            get
            {
                return BitConverter.ToInt16(_data, DataIndex + (int)Index.InitialValue);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.InitialValue, 2);
            }
        }

        /// <summary>
        /// Comma shift in bits 5-7
        /// </summary>
        public byte CommaShift
        {
            get
            {
                return (byte)((_data[DataIndex + (int)Index.CommaShiftTextStyle] & 0xE0) >> 5);
            }
            set
            {
                // Shifting a byte left by five keeps only the value's low three bits, so
                // commaShift 9 stores as 1. Bits 0-4 of the byte are preserved.
                value &= 0x1F;
                value <<= 5;
                _data[DataIndex + (int)Index.CommaShiftTextStyle] = (byte)((_data[DataIndex + (int)Index.CommaShiftTextStyle] & ~0xE0) | (value & 0xE0));
            }
        }

        /// <summary>
        /// Text style in bits 0-2
        /// </summary>
        public byte TextStyle
        {
            get
            {
                return (byte)(_data[DataIndex + (int)Index.CommaShiftTextStyle] & 0x07);
            }
            set
            {
                // Touches only bits 0-2, leaving the comma shift and bits 3-4 as they were.
                _data[DataIndex + (int)Index.CommaShiftTextStyle] = (byte)((_data[DataIndex + (int)Index.CommaShiftTextStyle] & ~0x07) | (value & 0x07));
            }
        }

        public UInt16 Increment
        {
            get
            {
                // Reads offsets 14 and 15; TextLength follows at offset 16.
                return BitConverter.ToUInt16(_data, DataIndex + (int)Index.Increment);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Increment, 2);
            }
        }

        /// <summary>
        /// Length in bits 0-5. Bit 6 and 7 RFU
        /// </summary>
        public byte TextLength
        {
            get
            {
                return (byte)(_data[DataIndex + (int)Index.TextLength] & 0x3F);
            }
            set
            {
                // Six bits, so the text is at most 63 bytes, and 70 stores as 6.
                _data[DataIndex + (int)Index.TextLength] = (byte)((_data[DataIndex + (int)Index.TextLength] & ~0x3F) | (value & 0x3F));
            }
        }

        public string Text
        {
            get
            {
                // Reads exactly TextLength bytes from offset 17 and decodes them as ASCII, so a
                // TextLength of 0 yields an empty string.
                byte[] temp = new byte[TextLength];
                Array.Copy(_data, DataIndex + (int)Index.Text, temp, 0, TextLength);
                return Encoding.ASCII.GetString(temp);
            }
            set
            {
                // Copies TextLength bytes of the ASCII encoding, in which non-ASCII characters
                // become '?'. A shorter string makes Array.Copy throw an ArgumentException, and
                // null makes GetBytes throw.
                Array.Copy(Encoding.ASCII.GetBytes(value), 0, _data, DataIndex + (int)Index.Text, TextLength);
            }
        }

        /// <summary>
        /// The data that will be passed to output an converted to a number or a string
        /// </summary>
        public string AdditionalData
        {
            get
            {
                // The result buffer is sized from the whole buffer length minus Size and
                // TextLength. The copy below takes the bytes between the end of the text and
                // CrcIndex.
                int dataSize = _data.Length - (Size + TextLength);
                byte[] temp = new byte[dataSize];
                // Additional data starts right after the text: with TextLength 5 it begins at
                // DataIndex + 22.
                int i = DataIndex + (int)Index.Text + TextLength;
                Array.Copy(_data, i, temp, 0, CrcIndex - i);
                return Encoding.ASCII.GetString(temp);
            }
            set
            {
                // A null value leaves the buffer as it was.
                if (value != null)
                {
                    int temp = DataIndex + (int)Index.Text + TextLength;
                    // Copies exactly CrcIndex minus the start offset bytes, so the ASCII string
                    // must be at least that long or Array.Copy throws.
                    Array.Copy(Encoding.ASCII.GetBytes(value), 0, _data, temp, CrcIndex - temp);
                }
            }
        }

        public ShowMaskCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.SHOWMASK_COMMAND;
        }

        /// <summary>
        /// Construct message
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="versionNumber"></param>
        /// <param name="maskType"></param>
        /// <param name="terminalNumber"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="maskNumber"></param>
        /// <param name="maximum"></param>
        /// <param name="minimum"></param>
        /// <param name="initialValue"></param>
        /// <param name="commaShift"></param>
        /// <param name="textStyle"></param>
        /// <param name="increment"></param>
        /// <param name="textLength"></param>
        /// <param name="text"></param>
        /// <param name="additionalData"></param>
        /// <param name="additionalDataLen"></param>
        public ShowMaskCommand(byte addr, byte versionNumber, byte maskType, uint terminalNumber, byte sequenceNumber,
            UInt16 maskNumber, Int16 maximum, Int16 minimum, Int16 initialValue, byte commaShift, byte textStyle, UInt16 increment,
            byte textLength, string text, string additionalData, int additionalDataLen)
            : base(addr, CommandId.SHOWMASK_COMMAND, textLength + additionalDataLen)
        {
            // The base constructor is given textLength + additionalDataLen. Text and
            // AdditionalData later copy into the bytes from offset 17 up to CrcIndex, so that sum
            // has to match the text and data lengths passed in.
            VersionNumber = versionNumber;
            MaskType = maskType;
            // The terminal number argument fills the whole 32-bit socket mask.
            Sockets = terminalNumber;
            SequenceNumber = sequenceNumber;
            MaskNumber = maskNumber;
            Maximum = maximum;
            Minimum = minimum;
            InitialValue = initialValue;
            CommaShift = commaShift;
            TextStyle = textStyle;
            Increment = increment;
            // Must be assigned before Text and AdditionalData, since both take their offset and
            // copy length from it.
            TextLength = textLength;
            Text = text;
            AdditionalData = additionalData;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("MaskType:");
            stringBuilder.Append(MaskType);
            stringBuilder.Append(" sockets:");
            // Sockets is printed in uppercase hexadecimal, so 255 appears as FF.
            stringBuilder.Append(String.Format("{0:X}", Sockets));
            stringBuilder.Append(" mask number:");
            stringBuilder.Append(MaskNumber);
            stringBuilder.Append(" text: ");
            stringBuilder.Append(Text);
            return stringBuilder.ToString();
        }
    }
}
