namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out radio state values
    /// only with AliveMessages
    ///  STRUCT: RF_STATE / rfState
    /// </summary>
    [System.Serializable]
    public class RFState : AliveMessageItemType {

        /// <summary>
        /// Index 2 is skipped, so RSSI is read as a single byte at 1 and the byte at 2 is not
        /// exposed.
        /// </summary>
        public enum Index {
            Rssi = 1,
            Lqi = 3,
            TransmitPowerMode  = 4
        }
        public RFState(byte[] data) : base(data) {
            
        }
        public byte RSSI { get { return _data[(int)Index.Rssi];}}
        public byte LQI { get { return _data[(int)Index.Lqi]; } }
        public byte TransmitPowerMode { get { return _data[(int)Index.TransmitPowerMode]; } }
    }
}
