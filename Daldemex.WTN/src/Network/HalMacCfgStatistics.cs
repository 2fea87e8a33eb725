/*
 * Decodes the 7-byte HalMacCfgStatistics item. It holds a 16-bit counter at bytes 1..2, two bytes
 * that each pack two 4-bit counters, and two plain bytes.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out txFrameDone etc.  - values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class HalMacCfgStatistics : AliveMessageItemType 
    {
       /// <summary>
       /// Offset 2 is skipped because TxFrameDone is two bytes wide.
       /// </summary>
       public enum Index {
           TxFrameDone = 1,
            CatastrophicException_Count_Type = 3,
            LostTxFrameCount_TxUnderflowCount = 4,
            SendSync = 5,
            RFU = 6
        }


        public HalMacCfgStatistics(byte[] data)
            : base(data) {
        }

        /// <summary>
        /// BitConverter uses the machine byte order. On little-endian hardware, bytes 0x34, 0x12 at
        /// offsets 1 and 2 give 0x1234.
        /// </summary>
        public UInt16 TxFrameDone { get { return BitConverter.ToUInt16(_data, (int)Index.TxFrameDone); } }
        /// <summary>
        /// The low nibble is the count and the high nibble the type, each in 0..15. Byte 0x5A gives
        /// count 10 and type 5. Offset 4 splits the same way.
        /// </summary>
        public byte CatastrophicExceptionCount { get { return (byte)(_data[(int)Index.CatastrophicException_Count_Type] & 0x0F); } }
        public byte CatastrophicExceptionType { get { return (byte)((_data[(int)Index.CatastrophicException_Count_Type] >> 4) & 0x0F); } }
        public byte LostTxFrameCount { get { return (byte)(_data[(int)Index.LostTxFrameCount_TxUnderflowCount] & 0x0F); } }
        public byte TxUnderflowCount { get { return (byte)((_data[(int)Index.LostTxFrameCount_TxUnderflowCount] >> 4) & 0x0F); } }
        public byte SendSync { get { return _data[(int) Index.SendSync]; } }
        public byte RFU { get { return _data[(int) Index.RFU]; } }
    }
}
