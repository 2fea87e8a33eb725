using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out datamask values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class ShowMaskData : AliveMessageItemType {

        public enum Index {
            Mask1 = 1,
            Mask2 = 3
        }
        public ShowMaskData(byte[] data)
            : base(data) {
        }
        /// <summary>
        /// Two 16-bit masks at bytes 1-2 and 3-4, read in host byte order, which fills the 5-byte
        /// item.
        /// </summary>
        public UInt16 Mask1 { get { return BitConverter.ToUInt16(_data, (int)Index.Mask1); } }
        public UInt16 Mask2 { get { return BitConverter.ToUInt16(_data, (int)Index.Mask2); } }
    }
}
