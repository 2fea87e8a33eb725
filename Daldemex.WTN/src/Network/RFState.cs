namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out radio state values
    /// only with AliveMessages
    ///  STRUCT: RF_STATE / rfState
    /// </summary>
    [System.Serializable]
    public class RFState : AliveMessageItemType {

        /// <summary>
        /// After the type byte: one byte each for RSSI, LQI and the transmit power mode.
        /// </summary>
        public enum Index {
            Rssi = 1,
            Lqi = 2,
            TransmitPowerMode  = 3
        }
        public RFState(byte[] data) : base(data) {
            
        }
        public byte RSSI { get { return _data[(int)Index.Rssi];}}
        public byte LQI { get { return _data[(int)Index.Lqi]; } }
        public byte TransmitPowerMode { get { return _data[(int)Index.TransmitPowerMode]; } }
    }
}
