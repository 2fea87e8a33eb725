/*
 * Alive-message record that exposes a 16-bit sequence number from the buffer its base class holds.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class AliveMsgState : AliveMessageItemType
    {
        #region Computed Properties

        public enum Index
        {
            SeqNr = 1
        }

        #endregion

        #region Constructors

        public AliveMsgState(byte [] data)
            : base(data)
        {
        }

        #endregion

        #region Public methods

        public ushort SeqNr
        {
            // Bytes 1 and 2, joined in the host's byte order by BitConverter.
            get { return BitConverter.ToUInt16(_data, (int) Index.SeqNr); }
        }

        #endregion
    }
}
