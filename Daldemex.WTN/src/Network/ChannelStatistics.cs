/*
 * Alive-message record that exposes two five-byte activation blocks, inbound at offsets 1–5 and
 * outbound at 6–10, so the buffer needs at least 11 bytes or Array.Copy throws.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class ChannelStatistics : AliveMessageItemType
    {
        #region Properties
        private const int InActivationsLength = 5;
        private const int OutActivationsLength = 5;

        #endregion

        public enum Index
        {
            InActivations = 1,
            /// <summary>
            /// Starts right after the five inbound bytes: 1 + 5 = 6.
            /// </summary>
            OutActivations = 6
        }

        #region Constructors

        public ChannelStatistics(byte[] data)
            : base(data)
        {
        }

        #endregion

        #region Public methods

        public byte[] InActivations
        {
            get
            {
                // Each read returns a fresh copy, so changing the returned array leaves the stored
                // record untouched.
                var retVal = new byte[InActivationsLength];
                Array.Copy(_data, (int) Index.InActivations, retVal, 0, InActivationsLength);
                return retVal;
            }
        }

        public byte[] OutActivations
        {
            get
            {
                var retVal = new byte[OutActivationsLength];
                Array.Copy(_data, (int) Index.OutActivations, retVal, 0, OutActivationsLength);
                return retVal;
            }
        }

        #endregion
    }
}
