/*
 * Parses a buffer holding a run of device status items into one object that has a property for
 * each kind of item. The constructor walks the buffer from startIndex. Each item starts with a
 * type byte, and the switch picks the item class for that type. copy cuts out that item's fixed
 * byte count, type byte included, and the cursor then moves past it. The sizes are the constants
 * on AliveMessageItemType, so each item class reads its fields at fixed offsets from 1 in its own
 * slice. A DeviceState item can only be decoded after a DeviceInfo item earlier in the same
 * buffer, because its length depends on that item.
 */
using System;

namespace Daldemex.WTN.Network {
    [Serializable]
    public class AliveMessage{
        /// <summary>
        /// The Info Messages to send. 
        /// A message always begins with a UINT8 being the type
        /// followd by the optional 
        /// a struct. See there for more info.
        /// </summary>
        public AliveMessageItemType.AliveMessage_Itemtype AliveMessageType { get; set; }
        /// <summary>
        /// Each item property stays null unless an item of that type occurs in the buffer. If a
        /// type occurs twice, only the later one is kept.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }
        public SocketModeData SocketModeData { get; set; }
        public DeviceState DeviceState { get; set; }
        public TimeState TimeState { get; set; }
        public AliveMsgState AliveMsgState { get; set; }
        public ChannelStatistics ChannelStatistics { get; set; }
        public SendDataState SendDataState { get; set; }
        public DataConfirmationState DataConfirmationState { get; set; }
        public USARTStatistics USARTStatistics { get; set; }
        public UartStatistics UartStatistics { get; set; }
        public MacRadioDefsStatistics MacRadioDefsStatistics { get; set; }
        public MacRxStatistics MacRxStatistics { get; set; }
        public MacTxStatistics MacTxStatistics { get; set; }
        public HalMacCfgStatistics HalMacCfgStatistics { get; set; }
        public ChannelDataStatistics ChannelDataStatistics { get; set; }
        public SyncStatistics SyncStatistics { get; set; }
        public OSALMemoryStatistics OSALMemoryStatistics { get; set; }
        public RFState RFState { get; set; }
        public ShowMaskData ShowMaskData { get; set; }

        /// <summary>
        /// Leaves every item property null.
        /// </summary>
        private AliveMessage() {
            
        }

        /// <summary>
        /// startIndex is the offset of the first item's type byte. A null buffer, or a startIndex
        /// at or past the end, gives an object with all items null. Parsing stops without error at
        /// the first type byte not in the enum, or at a DeviceState met before any DeviceInfo, and
        /// keeps the items already parsed. Example: data = {3, r, l, p, 4, a, b} from 0 reads an
        /// RFState from bytes 0..3 and moves to 4. It then reads an AliveMsgState from bytes 4..6
        /// and moves to 7, which equals Length, so the loop ends.
        /// </summary>
        public AliveMessage(byte[] data, int startIndex) {

            // All nineteen enum values have a case, and every case either returns or advances
            // startIndex by at least 3 bytes (the smallest size). The loop therefore always ends.
            while (data != null && data.Length > startIndex) {
            // safety first  -  att not to step over data end

                // the first item of every alive cmd is the descriptor byte which shows
                // us which real alivecmd we're dealing with
                var enumCheck = data[startIndex];
                // enumCheck is a byte, matching the enum's byte underlying type, which
                // Enum.IsDefined requires. An undefined value ends parsing because there is no
                // size to skip it by.
                if (Enum.IsDefined(typeof(AliveMessageItemType.AliveMessage_Itemtype), enumCheck)) {
                    AliveMessageType = (AliveMessageItemType.AliveMessage_Itemtype) enumCheck;

                    switch (AliveMessageType) {
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_ALIVEMSGSTATE:
                            // Every case follows the same pattern: copy a fixed-size slice that
                            // begins at the type byte, hand it to the item class, then advance by
                            // the same size. Here AliveMsgState.AliveMsgStateSize resolves to the
                            // constant inherited from AliveMessageItemType, not to the property.
                            // If the slice would run past the end, copy returns zeros instead, and
                            // the advance pushes startIndex beyond Length so the loop ends.
                            AliveMsgState = new AliveMsgState(copy(data,AliveMsgState.AliveMsgStateSize, startIndex));
                            startIndex += AliveMsgState.AliveMsgStateSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_CHANNELDATASTATISTICS:
                            ChannelDataStatistics = new ChannelDataStatistics(copy(data,ChannelDataStatistics.ChannelDataStatisticsSize, startIndex));
                            startIndex += ChannelDataStatistics.ChannelDataStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_CHANNELSTATISTICS:
                            ChannelStatistics = new ChannelStatistics((copy(data,ChannelStatistics.ChannelStatisticsSize,startIndex)));
                            startIndex += ChannelStatistics.ChannelStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DATACONFIRMATIONSTATE:
                            DataConfirmationState = new DataConfirmationState(copy(data, DataConfirmationState.DataConfirmationStateSize,startIndex));
                            startIndex += DataConfirmationState.DataConfirmationStateSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICEINFO:
                            DeviceInfo = new DeviceInfo(copy(data, DeviceInfo.DeviceInfoSize, startIndex));
                            startIndex += DeviceInfo.DeviceInfoSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICESTATE:
                            // The DeviceState length depends on a DeviceInfo parsed in an earlier
                            // pass of this loop. Without one the length is unknown, so parsing
                            // ends here and later items stay null.
                            if (DeviceInfo != null)
                            {
                                // in FW 1.3+ the DeviceStateSize has changed  - we need to check it
                                if (DeviceInfo.MajorVersion.CompareTo("13") == 0)
                                {
                                    // A MajorVersion equal to "13" selects the 4-byte layout.
                                    // Every other value selects the 5-byte layout.
                                    DeviceState = new DeviceState(copy(data, DeviceState.DeviceStateSize13, startIndex));
                                    startIndex += DeviceState.DeviceStateSize13;
                                }
                                else
                                {
                                    DeviceState = new DeviceState(copy(data, DeviceState.DeviceStateSize14, startIndex));
                                    startIndex += DeviceState.DeviceStateSize14;
                                }
                            }
                            else
                                return;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_HALMACCFGSTATISTICS:
                            HalMacCfgStatistics = new HalMacCfgStatistics(copy(data, HalMacCfgStatistics.HalMacCfgStatisticsSize, startIndex));
                            startIndex += HalMacCfgStatistics.HalMacCfgStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACRADIODEFSSTATISTICS:
                            MacRadioDefsStatistics = new MacRadioDefsStatistics(copy(data, MacRadioDefsStatistics.MacRadioDefsStatisticsSize, startIndex));
                            startIndex += MacRadioDefsStatistics.MacRadioDefsStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACRXSTATISTICS:
                            MacRxStatistics = new MacRxStatistics(copy(data, MacRxStatistics.MacRxStatisticsSize, startIndex));
                            startIndex += MacRxStatistics.MacRxStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACTXSTATISTICS:
                            MacTxStatistics = new MacTxStatistics(copy(data, MacTxStatistics.MacTxStatisticsSize, startIndex));
                            startIndex += MacTxStatistics.MacTxStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_OSALMEMORYSTATISTICS:
                            OSALMemoryStatistics = new OSALMemoryStatistics(copy(data, OSALMemoryStatistics.OSALMemoryStatisticsSize, startIndex));
                            startIndex += OSALMemoryStatistics.OSALMemoryStatisticsSize;
                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_RFSTATE:
                            RFState = new RFState(copy(data, RFState.RFStateSize, startIndex));
                            startIndex += RFState.RFStateSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SENDDATASTATE:
                            SendDataState = new SendDataState(copy(data, SendDataState.SendDataStateSize, startIndex));
                            startIndex += SendDataState.SendDataStateSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SOCKETMODEDATA:
                            SocketModeData = new SocketModeData(copy(data, SocketModeData.SocketModeDataSize, startIndex));
                            startIndex += SocketModeData.SocketModeDataSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SYNCSTATISTICS:
                            SyncStatistics = new SyncStatistics(copy(data, SyncStatistics.SyncStatisticsSize, startIndex));
                            startIndex += SyncStatistics.SyncStatisticsSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_TIMESTATE:
                            TimeState = new TimeState(copy(data, TimeState.TimeStateSize, startIndex));
                            startIndex += TimeState.TimeStateSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_UARTSTATISTICS:
                            UartStatistics = new UartStatistics(copy(data, UartStatistics.UartStatisticsSize, startIndex));
                            startIndex += UartStatistics.UartStatisticsSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_USARTSTATISTICS:
                            USARTStatistics = new USARTStatistics(copy(data, USARTStatistics.USARTStatisticsSize, startIndex));
                            startIndex += USARTStatistics.USARTStatisticsSize;

                            break;
                        case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SHOWMASKDATA:
                            ShowMaskData = new ShowMaskData(copy(data, ShowMaskData.ShowMaskDataSize, startIndex));
                            startIndex += ShowMaskData.ShowMaskDataSize;
                            break;
                    }
                }
                else
                    return;
            }
        }

        /// <summary>
        /// Returns a new array of size bytes taken from data starting at startIndex. If fewer than
        /// size bytes remain, nothing is copied and an all-zero array is returned, so the item
        /// reads zeros, type byte included. Example: with 5 bytes left, a 16-byte TimeState gets 16
        /// zero bytes.
        /// </summary>
        private byte[] copy(byte[] data, int size, int startIndex) {
            var destination = new byte[size];
            if ((data.Length - startIndex) >= destination.Length)
            {
                Array.Copy(data, startIndex, destination, 0, destination.Length);
            }
            return destination;
        }
    }
}
