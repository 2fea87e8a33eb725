/*
 * Alive-message record holding a compressed address plus timing and synchronization fields at
 * fixed offsets, so it needs at least 16 bytes because LastSyncSeqNr sits at 14–15.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class TimeState : AliveMessageItemType
    {
        #region Properties

        private const int CompressedExtAddrSize = 5;

        #endregion

        public enum Index
        {
            CompressedExtAddr = 1,
            /// <summary>
            /// Follows the five address bytes at 1–5, matching CompressedExtAddrSize: 1 + 5 = 6.
            /// </summary>
            MicroSecTimeMs = 6,
            MicroSecTimeUs = 10,
            SynchronizationStatisticsTimeserverStarts = 12,
            SynchronizationStatisticsTimeserverStops = 13,
            SynchronizationStatisticsLastSyncSeqNr = 14
        }

        #region Constructors

        public TimeState(byte [] data)
            : base(data)
        {
            // Built from the constructor's data array at offset 1. Because the property is
            // settable, assigning a new address later does not change the buffer that the other
            // getters read.
            CompressedExtAddr = new CompressedAddress(data, (int)Index.CompressedExtAddr);
        }

        #endregion

        #region Public methods

        public CompressedAddress CompressedExtAddr { get; set; }

        public int MicroSecTimeMs
        {
            // Int32 over bytes 6–9 and, for MicroSecTimeUs, Int16 over bytes 10–11, both in the
            // host's byte order.
            get { return BitConverter.ToInt32(_data, (int) Index.MicroSecTimeMs); }
        }

        public short MicroSecTimeUs
        {
            get { return BitConverter.ToInt16(_data, (int) Index.MicroSecTimeUs); }
        }

        public byte SynchronizationStatisticsTimeserverStarts
        {
            get { return _data[(int) Index.SynchronizationStatisticsTimeserverStarts]; }
        }

        public byte SynchronizationStatisticsTimeserverStops
        {
            get { return _data[(int) Index.SynchronizationStatisticsTimeserverStops]; }
        }

        public ushort SynchronizationStatisticsLastSyncSeqNr
        {
            get { return BitConverter.ToUInt16(_data, (int) Index.SynchronizationStatisticsLastSyncSeqNr); }
        }

        #endregion
    }
}
