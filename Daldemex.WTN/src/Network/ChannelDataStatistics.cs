using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out RXMessages-Count etc.  - values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class ChannelDataStatistics : AliveMessageItemType {

        /// <summary>
        /// Both fields are reserved bytes, passed through as they are.
        /// </summary>
        public enum Index {
           RFU1 = 1,
            RFU2 = 2
        }
        public ChannelDataStatistics(byte[] data)
            : base(data) {
        }
        public byte RFU1 { get { return _data[(int)Index.RFU1]; } }
        public byte RFU2 { get { return _data[(int)Index.RFU2]; } }
    }
}
