/*
 * Wraps the request-data-mask command, a seven-byte payload: a four-bit version in byte 0, a
 * 32-bit socket mask in bytes 1 to 4, and a 16-bit word at bytes 5 and 6. That word holds a 13-bit
 * mask number below a 3-bit sequence number. MaskNumber and SequenceNumber share byte 6, and each
 * setter preserves the other's bits, so they can be set in either order. The address-only
 * constructor writes no payload fields, so callers assign them through the properties afterwards.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class RequestDataMaskCommand : Rs485Command
    {
        private enum Index
        {
            VersionNumber = 0, // Version number in bits 0-3, 4-7 RFU
            Sockets = 1, // 4 bytes, bit mask
            MaskNumber = 5, // Mask number in bits 0-12, sequence number in 13-15
            SequenceNumber = 6, // Mask number in bits 0-12, sequence number in 13-15
        }

        protected override int PayloadSize
        {
            get { return 7; }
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
                // Clears bits 0-3 and ORs in the new nibble, leaving bits 4-7 untouched; 0x1A
                // stores as 0x0A.
                _data[DataIndex + (int)Index.VersionNumber] = (byte)((_data[DataIndex + (int)Index.VersionNumber] & ~0x0f) | (value & 0x0f));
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
                // On a little-endian host these three bits are the top three bits of the 16-bit
                // word that MaskNumber reads.
                return (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0xE0) >> 5);
            }
            set
            {
                value &= 0x07;
                value <<= 5;
                // Example: sequence 5 becomes 0xA0 in that byte.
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
                // Reads both bytes and drops the top three bits so the sequence number does not
                // leak into the result.
                UInt16 temp = BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber);
                temp &= 0x1FFF;
                return temp;
            }
            set
            {
                value &= 0x1FFF;
                // Fetches the current sequence bits from byte 6 so that writing both bytes does
                // not erase them. With mask 0x1234 and sequence 5 the word becomes 0xB234, written
                // as 0x34, 0xB2 on a little-endian host.
                UInt16 temp = _data[DataIndex + (int)Index.SequenceNumber];
                temp <<= 8;
                temp &= 0xE000;
                value |= temp;
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, 2);
            }
        }

        public RequestDataMaskCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.REQUESTDATAMASK_COMMAND;
        }

        public RequestDataMaskCommand(byte addr)
            : base(addr, CommandId.REQUESTDATAMASK_COMMAND)
        {
        }
    }
}
