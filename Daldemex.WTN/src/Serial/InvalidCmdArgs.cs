/*
 * Event data for a rejected command, carrying either a reason text or the raw bytes.
 */
using System;
using Rs485=Daldemex.WTN.Rs485;

namespace Daldemex.WTN.Serial
{
    public class InvalidCmdArgs : EventArgs
    {
        public const string NO_VALID_CMD_AT_ALL = "No valid cmd at all";
        public const string CRC_NOT_CONFORM = "Crc not conform";

        public string reason;

        public InvalidCmdArgs(string reason)
        {
            this.reason = reason;
        }

        public byte[] Data { get; set; }

        /// <summary>
        /// Leaves reason null, just as the other constructor leaves Data null.
        /// </summary>
        public InvalidCmdArgs(byte[] data)
        {
            Data = data;
        }
    }
}
