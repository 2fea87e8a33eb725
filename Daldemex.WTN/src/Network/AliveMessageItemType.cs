/*
 * Base class for the alive message items. It defines the item type codes and the byte length of
 * each item, counting its leading type byte, and it keeps the item's raw bytes. Subclasses pass
 * their slice to the public constructor and expose fields as reads at fixed offsets into _data,
 * where offset 0 is the type byte.
 */
using System;
namespace Daldemex.WTN.Network {
    [Serializable]
    public class AliveMessageItemType {
        /// <summary>
        /// indicates which message type is sent
        /// </summary>
        public enum AliveMessage_Itemtype : byte {
            /// <summary>
            /// Indicates that the device info struct is following
            /// </summary>
            ALIVEMSG_ITEMTYPE_DEVICEINFO = 0,
            ALIVEMSG_ITEMTYPE_DEVICESTATE = 1,
            ALIVEMSG_ITEMTYPE_TIMESTATE = 2,
            ALIVEMSG_ITEMTYPE_RFSTATE = 3,
            ALIVEMSG_ITEMTYPE_ALIVEMSGSTATE = 4,
            ALIVEMSG_ITEMTYPE_CHANNELSTATISTICS = 5,
            ALIVEMSG_ITEMTYPE_SENDDATASTATE = 6,
            ALIVEMSG_ITEMTYPE_DATACONFIRMATIONSTATE = 7,
            ALIVEMSG_ITEMTYPE_USARTSTATISTICS = 8,
            ALIVEMSG_ITEMTYPE_UARTSTATISTICS = 9,
            ALIVEMSG_ITEMTYPE_MACRADIODEFSSTATISTICS = 10,
            ALIVEMSG_ITEMTYPE_MACRXSTATISTICS = 11,
            ALIVEMSG_ITEMTYPE_MACTXSTATISTICS = 12,
            ALIVEMSG_ITEMTYPE_HALMACCFGSTATISTICS = 13,
            ALIVEMSG_ITEMTYPE_CHANNELDATASTATISTICS = 14,
            ALIVEMSG_ITEMTYPE_SYNCSTATISTICS = 15,
            ALIVEMSG_ITEMTYPE_OSALMEMORYSTATISTICS = 16,
            ALIVEMSG_ITEMTYPE_SOCKETMODEDATA = 17,
            ALIVEMSG_ITEMTYPE_SHOWMASKDATA = 18,
        }

        /// <summary>
        /// Each size counts the type byte plus the item's fields. For example, RFStateSize 4 is
        /// type + RSSI + LQI + TransmitPowerMode. OSALMemoryStatisticsSize 267 is the type byte, a
        /// failure byte, 256 object bytes, a reserved byte and two 4-byte counters.
        /// </summary>
        public const int DeviceInfoSize = 5;
        /// <summary>
        /// DeviceState has two lengths. AliveMessage picks one from the DeviceInfo parsed before
        /// it.
        /// </summary>
        public const int DeviceStateSize14 = 5;
        public const int DeviceStateSize13 = 4;
        public const int TimeStateSize = 16;
        public const int AliveMsgStateSize = 3;
        public const int SocketModeDataSize = 3;
        public const int ChannelStatisticsSize = 11;
        public const int SendDataStateSize = 3;
        public const int DataConfirmationStateSize = 9;
        public const int USARTStatisticsSize = 5;
        public const int UartStatisticsSize = 6;
        public const int MacRadioDefsStatisticsSize = 3;
        public const int MacRxStatisticsSize = 7;
        public const int MacTxStatisticsSize = 3;
        public const int HalMacCfgStatisticsSize = 7;
        public const int ChannelDataStatisticsSize = 3;
        public const int SyncStatisticsSize = 6;
        public const int OSALMemoryStatisticsSize = 267;
        public const int RFStateSize = 4;
        public const int ShowMaskDataSize = 5;

        /// <summary>
        /// Holds the array passed to the constructor itself, not a copy. Subclass getters index
        /// into it.
        /// </summary>
        protected byte[] _data;

        public AliveMessage_Itemtype AliveMsgItemType { get; set; }


        /// <summary>
        /// Reads the type from data[0] with a plain cast, so any byte value is accepted. An empty
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public AliveMessageItemType(byte[] data) {
            _data = data;
            AliveMsgItemType = (AliveMessage_Itemtype) data[0];
        }

        /// <summary>
        /// Leaves _data null, so the field getters of a subclass built this way would throw
        /// NullReferenceException.
        /// </summary>
        protected AliveMessageItemType() {
            
        }

    }
}
