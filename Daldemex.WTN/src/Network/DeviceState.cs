/*
 * Alive-message record that gives raw device-state values: a 16-bit MemAlo at bytes 1–2, then the
 * power state at byte 3 and the transmit power mode at byte 4.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class DeviceState : AliveMessageItemType
    {
        #region Computed Properties

        public enum Index
        {
            MemAlo = 1,
            PowerState = 3,
            TransmitPowerMode = 4
        }

        #endregion

        #region Public methods

        public DeviceState(byte [] data)
            : base(data)
        {
        }

        public ushort MemAlo
        {
            // BitConverter joins bytes 1 and 2 in the host's byte order.
            get { return BitConverter.ToUInt16(_data, (int) Index.MemAlo); }
        }

        public byte PowerState
        {
            get { return _data[(int) Index.PowerState]; }
        }

        public byte TransmitPowerMode
        {
            get { return _data[(int) Index.TransmitPowerMode]; }
        }

        #endregion
    }
}
