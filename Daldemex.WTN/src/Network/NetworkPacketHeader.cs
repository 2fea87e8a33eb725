/*
 * Parses and edits a network packet header: a fixed 16-byte part, optionally followed by a block
 * of not-acknowledged addresses. TryToParse copies those bytes out of a received buffer into a
 * private array, and every property then reads or writes that array at fixed offsets, so changes
 * never reach the source buffer. ToCsvString and GetCsvHeader produce matching semicolon-separated
 * columns. An instance made with the public constructor has no array until it is parsed, so its
 * accessors cannot be used.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class NetworkPacketHeader
    {
        /// <summary>
        /// Total header length in bytes: 16 for a standard header, or 16 plus the address block;
        /// ToCsvString checks it to decide whether that block exists.
        /// </summary>
        public int Size { get; set; }

        #region Properties

        /// <summary>
        /// Holds only the header bytes copied by TryToParse; null until then.
        /// </summary>
        private byte[] _data = null;

        #endregion

        #region enums

        /// <summary>
        /// Byte offsets inside the header; a 16-bit field spans its offset and the next byte, so
        /// SrcSeqNr covers bytes 6–7 and CRC covers 14–15.
        /// </summary>
        private enum Index
        {
            SrcNodeAddr = 0,
            Radius = 5,
            SrcSeqNr = 6,
            Options = 8,
            DestGroupID = 9,
            DestEndpoint = 10,
            CommandID = 11,
            RawExtendedOptions = 12,
            RFU2 = 13,
            CRC = 14,
            ExtendedHeaderStart = 16
        }

        private enum Endpoint
        {
            NETWORK_ENDPOINT = 0,
            SYNC_ENDPOINT = 2,
            STOPWATCH_ENDPOINT = 3,
            GAZ_ENDPOINT = 4,
            CHDATA_ENDPOINT = 5,
            SOCKETMANAGER_ENDPOINT = 6,
            SERIAL_DATA_ENDPOINT = 7,
            TIMESYNCPROFILE_REMOTING_ENDPOINT = 8,
            MAINTENANCE_ENDPOINT = 9
        }

        enum StopwatchEndpointCommands
        {
            TRIGGER = 0x01,
            PULSEHOLDDETECTED = 0x03
        }

        #endregion

        #region Public methods

        public NetworkPacketHeader()
        {
            Size = NETWORK_HEADER_STANDARD_SIZE;
        }

        /// <summary>
        /// Flag bits in the low nibble of Options; the high nibble holds the count of
        /// not-acknowledged addresses, which NumOfAcks reads.
        /// </summary>
        public const byte NETWORKOPTION_HIGHPRIO = 1;
        public const byte NETWORKOPTION_REQUESTACK = 2;
        public const byte NETWORKOPTION_ACKPACKET = 4;
        public const byte NETWORKOPTION_EXTENDEDHEADER = 8;

        public const int NETWORK_HEADER_STANDARD_SIZE = 16;
        public const int NETWORK_HEADER_STARDARD_NO_ACK_PACKETS = 4;

        /// <summary>
        /// Returns null when fewer than 16 bytes remain after offset, or when an announced address
        /// block does not fit. The block is copied only when the ACKPACKET bit is clear and the
        /// high nibble of Options is non-zero; the EXTENDEDHEADER bit is not consulted. Example:
        /// Options 0x21 gives a count of 2 with the ACKPACKET bit clear, so 16 + 2 ×
        /// CompressedAddress.Size bytes must be present, and that sum becomes Size.
        /// </summary>
        public static NetworkPacketHeader TryToParse(byte[] data, int offset)
        {
            var retVal = new NetworkPacketHeader();
            if (data.Length - offset < NETWORK_HEADER_STANDARD_SIZE)
                return null;

            var numOfAcks = (data[(int)Index.Options + offset] & 0xF0) >> 4;
            if ((data[(int)Index.Options + offset] & NETWORKOPTION_ACKPACKET) == 0 && numOfAcks > 0)
            {
                //extended header is there..
                if (data.Length - offset >=
                    NETWORK_HEADER_STANDARD_SIZE + numOfAcks * CompressedAddress.Size)
                {
                    var extendedSize = numOfAcks * CompressedAddress.Size;
                    retVal.Size = NETWORK_HEADER_STANDARD_SIZE +
                                  extendedSize;

                    retVal._data = new byte[NETWORK_HEADER_STANDARD_SIZE + extendedSize];
                    Array.Copy(data, offset, retVal._data, 0, (NETWORK_HEADER_STANDARD_SIZE + extendedSize));
                }
                else
                {
                    return null;
                }
            }
            else
            {
                //parse standard header only..
                retVal._data = new byte[NETWORK_HEADER_STANDARD_SIZE];
                // With the ACKPACKET bit set, any count in the high nibble is ignored for sizing,
                // so Size stays 16.
                Array.Copy(data, offset, retVal._data, 0, NETWORK_HEADER_STANDARD_SIZE);
            }

            return retVal;
        }

        #region Header parts

        /// <summary>
        /// The setter keeps the flag nibble and stores the low four bits of value in the high
        /// nibble, so Options 0x06 with value 3 becomes 0x36. It does not resize the array or
        /// change Size.
        /// </summary>
        public int NumOfAcks
        {
            get { return (_data[(int) Index.Options] & 0xF0) >> 4; }
            set { _data[(int) Index.Options] = (byte) ((_data[(int) Index.Options] & 0x0f) | ((value & 0x0f) << 4)); }
        }

        /// <summary>
        /// The getter builds a CompressedAddress over the array at offset 0; the setter copies
        /// CompressedAddress.Size bytes from the given address into that same place.
        /// </summary>
        public CompressedAddress SrcNodeAddr
        {
            get { return new CompressedAddress(_data, (int) Index.SrcNodeAddr); }
            set { Array.Copy(value.GetDataArray(), 0, _data, (int) Index.SrcNodeAddr, CompressedAddress.Size); }
        }

        public byte Radius
        {
            get { return _data[(int) Index.Radius]; }
            set { _data[(int) Index.Radius] = value; }
        }

        public ushort SrcSeqNr
        {
            get { return BitConverter.ToUInt16(_data, (int) Index.SrcSeqNr); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, (int) Index.SrcSeqNr, 2); }
        }

        public byte Options
        {
            get { return _data[(int) Index.Options]; }
            set { _data[(int) Index.Options] = value; }
        }

        public byte DestGroupID
        {
            get { return _data[(int) Index.DestGroupID]; }
            set { _data[(int) Index.DestGroupID] = value; }
        }

        public byte DestEndpoint
        {
            get { return _data[(int) Index.DestEndpoint]; }
            set { _data[(int) Index.DestEndpoint] = value; }
        }

        public byte CommandID
        {
            get { return _data[(int) Index.CommandID]; }
            set { _data[(int) Index.CommandID] = value; }
        }

        public byte RawExtendedOptions
        {
            get { return _data[(int) Index.RawExtendedOptions]; }
            set { _data[(int) Index.RawExtendedOptions] = value; }
        }

        /// <summary>
        /// High nibble of RawExtendedOptions (byte 12). The setter keeps the low nibble and only
        /// four bits of value, so 0x1A is stored as 0xA.
        /// </summary>
        public byte Version
        {
            get { return (byte) ((RawExtendedOptions & 0xF0) >> 4); }
            set { RawExtendedOptions = (byte) (((value & 0x0f) << 4) | (RawExtendedOptions & 0x0f)); }
        }

        /// <summary>
        /// Bit 3 (0x08) of RawExtendedOptions; clearing it masks with 0xF7, so the other seven
        /// bits, Version included, stay as they were.
        /// </summary>
        public bool IsSyncFrame
        {
            get { return ((RawExtendedOptions & 8) >> 3) == 1; }
            set
            {
                if (value) RawExtendedOptions = (byte) (RawExtendedOptions | 0x08);
                else RawExtendedOptions = (byte) (RawExtendedOptions & 0xF7);
            }
        }

        public byte RFU2
        {
            get { return _data[(int) Index.RFU2]; }
            set { _data[(int) Index.RFU2] = value; }
        }

        /// <summary>
        /// Bytes 14–15, read and written as they are; nothing here computes or checks the value.
        /// </summary>
        public ushort CRC
        {
            get { return BitConverter.ToUInt16(_data, (int) Index.CRC); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, (int) Index.CRC, 2); }
        }

        /// <summary>
        /// Reads NumOfAcks addresses one after another, starting at byte 16. The array holds them
        /// only when Size exceeds 16, which is the check ToCsvString makes before calling this.
        /// </summary>
        public CompressedAddress[] GetNotAcknowledgedAddresses()
        {
            var naCompressedAddresses = new CompressedAddress[NumOfAcks];
            for (int i = 0; i < NumOfAcks; i++)
            {
                naCompressedAddresses[i] = new CompressedAddress(_data, NETWORK_HEADER_STANDARD_SIZE + (i * CompressedAddress.Size));
            }

            return naCompressedAddresses;
        }

        #endregion

        /// <summary>
        /// Names a command from its endpoint; only the stopwatch endpoint also looks at the command
        /// id. Endpoint 3 with id 1 gives "TriggerCmd", and with id 2 gives "StopwatchCmd".
        /// Endpoint values outside the enum, such as 1, give "NotResolvable".
        /// </summary>
        private string ResolveCommandId(byte destEndpoint, byte commandId)
        {
            switch ((Endpoint) destEndpoint)
            {
                case Endpoint.NETWORK_ENDPOINT:
                    return "NetworkCmd";
                case Endpoint.SYNC_ENDPOINT:
                    return "SyncCmd";
                case Endpoint.STOPWATCH_ENDPOINT:
                    switch ((StopwatchEndpointCommands) commandId)
                    {
                        case StopwatchEndpointCommands.TRIGGER:
                            return "TriggerCmd";

                        case StopwatchEndpointCommands.PULSEHOLDDETECTED:
                            return "PulseHoldCmd";
                    }

                    return "StopwatchCmd";
                case Endpoint.GAZ_ENDPOINT:
                    return "GAZCmd";
                case Endpoint.CHDATA_ENDPOINT:
                    return "ChDataCmd";
                case Endpoint.SOCKETMANAGER_ENDPOINT:
                    return "SocketManagerCmd";
                case Endpoint.SERIAL_DATA_ENDPOINT:
                    return "SerialDataCmd";
                case Endpoint.TIMESYNCPROFILE_REMOTING_ENDPOINT:
                    return "TimeSyncProfileCmd";

                case Endpoint.MAINTENANCE_ENDPOINT:
                    return "MaintenanceCmd";

                default:
                    break;
            }

            return "NotResolvable";
        }

        /// <summary>
        /// Writes the ten fields in GetCsvHeader's order, each followed by a semicolon, with
        /// numbers as decimal text. Any not-acknowledged addresses follow, separated but not
        /// terminated by semicolons; without them the row ends in a semicolon. CRC and Size are not
        /// written.
        /// </summary>
        public string ToCsvString()
        {
            var sb = new StringBuilder();

            sb.Append(SrcNodeAddr);
            sb.Append(CsvSeparator);
            sb.Append(Radius);
            sb.Append(CsvSeparator);
            sb.Append(SrcSeqNr);
            sb.Append(CsvSeparator);
            sb.Append(Options);
            sb.Append(CsvSeparator);
            sb.Append(DestGroupID);
            sb.Append(CsvSeparator);
            sb.Append(DestEndpoint);
            sb.Append(CsvSeparator);
            sb.Append(CommandID);
            sb.Append(CsvSeparator);
            sb.Append(ResolveCommandId(DestEndpoint, CommandID));
            sb.Append(CsvSeparator);
            sb.Append(RawExtendedOptions);
            sb.Append(CsvSeparator);
            sb.Append(RFU2);
            sb.Append(CsvSeparator);

            if (Size > NETWORK_HEADER_STANDARD_SIZE)
            {
                var addrs = GetNotAcknowledgedAddresses();
                for (int i = 0; i < NumOfAcks; i++)
                {
                       sb.Append(addrs[i]);
                    if (i != (NumOfAcks - 1))
                    {
                        sb.Append(CsvSeparator);
                    }


                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Always lists four NA-Addr columns, regardless of how many addresses a row carries, and
        /// ends without a trailing separator.
        /// </summary>
        public static string GetCsvHeader()
        {
            var sb = new StringBuilder();

            sb.Append("SrcNodeAddr");
            sb.Append(CsvSeparator);
            sb.Append("Radius");
            sb.Append(CsvSeparator);
            sb.Append("SrcSeqNr");
            sb.Append(CsvSeparator);
            sb.Append("Options");
            sb.Append(CsvSeparator);
            sb.Append("DestGroupID");
            sb.Append(CsvSeparator);
            sb.Append("DestEndpoint");
            sb.Append(CsvSeparator);
            sb.Append("CommandID");
            sb.Append(CsvSeparator);
            sb.Append("ResolvedCmd");
            sb.Append(CsvSeparator);
            sb.Append("RawExtendedOptions");
            sb.Append(CsvSeparator);
            sb.Append("RFU2");
            sb.Append(CsvSeparator);
            sb.Append("NA-Addr1");
            sb.Append(CsvSeparator);
            sb.Append("NA-Addr2");
            sb.Append(CsvSeparator);
            sb.Append("NA-Addr3");
            sb.Append(CsvSeparator);
            sb.Append("NA-Addr4");


            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Shared by both CSV methods, so rows and the header split the same way.
        /// </summary>
        private const string CsvSeparator = ";";
    }
}
