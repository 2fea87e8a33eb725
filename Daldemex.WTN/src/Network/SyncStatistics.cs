/*
 * Decodes the 6-byte SyncStatistics item. Bytes 1 and 5 are whole 8-bit values, and bytes 2 to 4
 * each hold two 4-bit counters.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out synchronisation statistics values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class SyncStatistics : AliveMessageItemType {

        /// <summary>
        /// In each member name, the part after SyncFrameReceived_ lists the fields at that offset.
        /// For the packed bytes, the first field named is the low nibble and the second the high
        /// nibble.
        /// </summary>
        public enum Index {
            SyncFrameReceived_AlreadyReceived = 1,
            SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf = 2,
            SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer = 3,
            SyncFrameReceived_SyncOk_TooLargeTimeDifference = 4,
            SyncFrameReceived_RFU = 5
        }
        public SyncStatistics(byte[] data) : base(data) {
        }

        public byte SyncFrameReceivedAlreadyReceived { get { return _data[(int) Index.SyncFrameReceived_AlreadyReceived]; }}
        /// <summary>
        /// Byte 0xA2 at offset 2 gives SyncFrameReceivedIllegalSyncTime 2 and
        /// SyncFrameReceivedFoundWrongTimeserverShouldBeSelf 10. Offsets 3 and 4 split the same
        /// way, low nibble first.
        /// </summary>
        public byte SyncFrameReceivedIllegalSyncTime { get { return (byte) (_data[(int) Index.SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf]&0x0f);}}
        public byte SyncFrameReceivedFoundWrongTimeserverShouldBeSelf { get { return (byte)((_data[(int)Index.SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf] >> 4)&0x0f); } }
        public byte SyncFrameReceivedFoundWrongTimeserverShouldBeOther { get { return (byte)(_data[(int)Index.SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer]&0x0f); } }
        public byte SyncFrameReceivedSetSelfTimeServer { get { return (byte)((_data[(int)Index.SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer] >> 4) & 0x0f); } }
        public byte SyncFrameReceivedSyncOk { get { return (byte)(_data[(int)Index.SyncFrameReceived_SyncOk_TooLargeTimeDifference]&0x0f); } }
        public byte SyncFrameReceivedTooLargeTimeDifference { get { return (byte)((_data[(int)Index.SyncFrameReceived_SyncOk_TooLargeTimeDifference] >> 4) & 0x0f); } }
        /// <summary>
        /// Offset 5 is the last byte of the 6-byte item.
        /// </summary>
        public byte SyncFrameReceivedRFU { get { return _data[(int)Index.SyncFrameReceived_RFU];}}
    }
}
