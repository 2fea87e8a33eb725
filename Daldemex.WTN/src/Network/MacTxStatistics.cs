/*
 * Decodes the 3-byte MacTxStatistics item into four 4-bit values, two per data byte.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out txFrame values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class MacTxStatistics : AliveMessageItemType {
        /// <summary>
        /// Offset 1 holds MacSleepState in the low nibble and CRCFailure in the high nibble. Offset
        /// 2 holds the delay and delete message values in the same way.
        /// </summary>
        public enum Index {
            MacTxFrame_MacSleepState_CRCFailure = 1,
            MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage  = 2
        }
        public MacTxStatistics(byte[] data)
            : base(data) {
        }
        /// <summary>
        /// Masking with 0x0F, after the shift for the high nibble, keeps every result in 0..15.
        /// </summary>
        public byte MacTxFrameMacSleepState { get { return (byte)(_data[(int)Index.MacTxFrame_MacSleepState_CRCFailure]&0x0F); } }
        public byte MacTxFrameCRCFailure { get { return (byte)((_data[(int)Index.MacTxFrame_MacSleepState_CRCFailure] >> 4)&0x0F); } }
        public byte MacTxFrameMsgtRpsDelayMessage { get { return (byte)(_data[(int)Index.MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage] & 0x0F); } }
        public byte MacTxFrameMsgtRpsDeleteMessage { get { return (byte)((_data[(int)Index.MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage] >> 4) & 0x0F); } }
    }
}
