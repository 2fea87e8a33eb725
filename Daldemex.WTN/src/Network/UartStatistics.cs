/*
 * Decodes the 6-byte UartStatistics item. It holds a count byte at offset 1 and four bytes at
 * offsets 2..5, each split into two 4-bit counters that are returned as OsalUartWriteMsgStatistics
 * entries.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out UART-Values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class UartStatistics : AliveMessageItemType {
        public enum Index {
            NrOfUarts = 1,
            OsalUartWriteMsgStatistics = 2
        }
        public UartStatistics(byte[] data) : base(data) {
        }

        /// <summary>
        /// Number of entries, one byte each. Together with the type byte and the NrOfUarts byte
        /// this makes UartStatisticsSize, 6.
        /// </summary>
        private const int OsalUartWriteMsgStatisticsSize = 4;

        /// <summary>
        /// Holds the two nibbles taken from one byte.
        /// </summary>
        public class OsalUartWriteMsgStatistics {
            public byte IgnoredDueToMaxListSize { get; set; }
            public byte IgnoredDueToSeqNr { get; set; }

            public OsalUartWriteMsgStatistics(byte ignoredDueToMaxListSize, byte ignoredDueToSeqNr) {
                IgnoredDueToMaxListSize = ignoredDueToMaxListSize;
                IgnoredDueToSeqNr = ignoredDueToSeqNr;
            }
        }

        public byte NrOfUarts { get { return _data[(int)Index.NrOfUarts];}}
        public OsalUartWriteMsgStatistics[] UartWriteMsgStatistics
        {
            get
            {
                // Always builds four entries, whatever NrOfUarts holds, and builds a new array on
                // each call. The low nibble becomes IgnoredDueToMaxListSize and the high nibble
                // IgnoredDueToSeqNr, so byte 0x31 gives 1 and 3.
                var uartWriteMsgStatistics = new OsalUartWriteMsgStatistics[OsalUartWriteMsgStatisticsSize];
                for (var i = 0; i < OsalUartWriteMsgStatisticsSize; i++) {
                    var ignoredDueToMaxListSize = (byte)(_data[(int)Index.OsalUartWriteMsgStatistics + i] & 0x0F);
                    var ignoredDueToSeqNr = (byte)((_data[(int)Index.OsalUartWriteMsgStatistics + i] >> 4) & 0x0F);
                    uartWriteMsgStatistics[i] = new OsalUartWriteMsgStatistics(ignoredDueToMaxListSize, ignoredDueToSeqNr);
                }
                return uartWriteMsgStatistics;
            }
        }
    }
}
