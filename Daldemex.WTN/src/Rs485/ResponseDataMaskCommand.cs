using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    /// <summary>
    /// Reply carrying one display mask's data; the six header bytes are followed by DataLength
    /// bytes of data.
    /// </summary>
    [Serializable]
    public class ResponseDataMaskCommand : Rs485Command
    {
        public enum RspDataType : byte
        {
            NumberInt = 0,
            ASCII = 1,
        }

        private enum Index
        {
            VersionNumber = 0, // Version number in bits 0-3, 4-7 RFU
            Socket = 1, // bits 0-6 Sockets (port no), bit 7 RFU
            MaskNumber = 2, // Mask number in bits 0-12, sequence number in 13-15
            SequenceNumber = 3, // Mask number in bits 0-12, sequence number in 13-15
            /// <summary>
            /// One byte packs the length in bits 2-7 (up to 63 bytes) and the data type in bits
            /// 0-1.
            /// </summary>
            DataLength = 4, // Data length in bits 2-7, data type in bits 0-1
            Data = 5, // Data starts here
        }

        protected override int PayloadSize
        {
            get { return 6; /*Excluding data field*/}
        }

        /// <summary>
        /// Version number in bits 0-3, 4-7 RFU
        /// </summary>
        public byte VersionNumber
        {
            get
            {
                return (byte)(_data[DataIndex + (int)Index.VersionNumber] & 0x0f);
            }
            set
            {
                _data[DataIndex + (int)Index.VersionNumber] = (byte)((_data[DataIndex + (int)Index.VersionNumber] & ~0x0f) | (value & 0x0f));
            }
        }

        /// <summary>
        /// Socket (terminal number) in bits 0-6. bit 7 is RFU.
        /// </summary>
        public byte Socket
        {
            get
            {
                return _data[DataIndex + (int)Index.Socket];
            }
            set
            {
                // The whole byte is written, so bit 7 is not masked.
                _data[DataIndex + (int)Index.Socket] = value;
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
                UInt16 temp = BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber);
                temp &= 0x1FFF;
                return temp;
            }
            set
            {
                value &= 0x1FFF;
                UInt16 temp = _data[DataIndex + (int)Index.SequenceNumber];
                temp <<= 8;
                temp &= 0xE000;
                value |= temp;
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, 2);
            }
        }

        /// <summary>
        /// How the mask data is presented (Field name has wrong literal that
        /// this is client independent text, but TC only accepts ASCII or NumberInt data types)
        /// </summary>
        public RspDataType DataType
        {
            get
            {
                return (RspDataType)(_data[DataIndex + (int)Index.DataLength] & 0x03);
            }
            set
            {
                _data[DataIndex + (int)Index.DataLength] = (byte)((_data[DataIndex + (int)Index.DataLength] & ~0x03) | ((byte)value & 0x03));
            }
        }

        /// <summary>
        /// Datalength in bytes
        /// </summary>
        public byte DataLength
        {
            get
            {
                // Example: a byte of 0x29 gives length 10 and type ASCII (1).
                return (byte)((_data[DataIndex + (int)Index.DataLength] & 0xFC) >> 2);
            }
            set
            {
                _data[DataIndex + (int)Index.DataLength] = (byte)((_data[DataIndex + (int)Index.DataLength] & ~0xFC) | ((value << 2) & 0xFC));
            }
        }

        public byte[] Data
        {
            get
            {
                // Guards against a frame shorter than the header plus the declared length before
                // copying.
                if (_data.Length >= DataIndex + (int)Index.Data + DataLength)
                {
                    byte[] temp = new byte[DataLength];
                    Array.Copy(_data, DataIndex + (int)Index.Data, temp, 0, DataLength);
                    return temp;
                }
                return null; 
            }
            set
            {
                // Copies exactly DataLength bytes, so DataLength must be set first and the value
                // must hold at least that many.
                Array.Copy(value, 0, _data, DataIndex + (int)Index.Data, DataLength);
            }
        }

        public ResponseDataMaskCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.RESPONSEDATAMASK_COMMAND;
        }

        public ResponseDataMaskCommand(byte addr)
            : base(addr, CommandId.RESPONSEDATAMASK_COMMAND)
        {
        }

    }
}
