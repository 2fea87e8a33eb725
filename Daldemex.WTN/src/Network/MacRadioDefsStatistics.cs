/*
 * Decodes the 3-byte MacRadioDefsStatistics item, whose two data bytes each hold two 4-bit values.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out radioStatistics  values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class MacRadioDefsStatistics : AliveMessageItemType {

        public enum Index {
            SrfOff_SrxOn = 1,
            StxOn_RFU = 2
        }
        public MacRadioDefsStatistics(byte[] data)
            : base(data) {
        }

        /// <summary>
        /// The low nibble of byte 1 is SrfOff and the high nibble is SrxOn, so 0x21 gives 1 and 2.
        /// Byte 2 splits the same way into StxOn and RFU.
        /// </summary>
        public byte SrfOff { get { return (byte)(_data[(int)Index.SrfOff_SrxOn] & 0x0F); } }
        public byte SrxOn { get { return (byte)((_data[(int)Index.SrfOff_SrxOn] >> 4) & 0x0F); } }
        public byte StxOn { get { return (byte)(_data[(int)Index.StxOn_RFU] & 0x0F); } }
        public byte RFU { get { return (byte)((_data[(int)Index.StxOn_RFU] >> 4) & 0x0F); } }
    }
}
