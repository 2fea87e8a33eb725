/*
 * Reads two status values from the send-data item of an alive message: byte 1 is split into low
 * and high 4-bit values, and byte 2 is read whole. Nothing here writes the bytes.
 */
using System;

namespace Daldemex.WTN.Network
{
    /// <summary>
    /// Decodes the send-data item of an alive message.
    /// </summary>
    [Serializable]
    public class SendDataState : AliveMessageItemType
    {
        #region Computed Properties

        public enum Index
        {
            ZNwkNoNetworks_ZMacFrameTooLong = 1,
            ZMemError = 2
        }

        #endregion

        #region Public methods

        public SendDataState(byte [] data)
            : base(data)
        {
        }

        public byte ZNwkNoNetworks
        {
            // Low nibble, e.g. byte 0x52 gives 2 here and 5 for ZMacFrameTooLong.
            get { return (byte) (_data[(int) Index.ZNwkNoNetworks_ZMacFrameTooLong] & 0x0F); }
        }

        public byte ZMacFrameTooLong
        {
            get { return (byte) ((_data[(int) Index.ZNwkNoNetworks_ZMacFrameTooLong] >> 4) & 0x0F); }
        }

        public byte ZMemError
        {
            // The whole byte is returned without masking.
            get { return _data[(int) Index.ZMemError]; }
        }

        #endregion
    }
}
