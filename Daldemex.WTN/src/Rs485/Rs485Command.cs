/*
 * Represents one RS485 frame held in a single byte array: address byte, command byte, payload, and
 * a two-byte CRC at the end. A frame to send is built from an address, id and payload, then sealed
 * with CalculateChecksum. A received frame is parsed by ParseCommand, which picks a subclass by
 * command id, carries the acknowledge bit over, and rejects frames whose CRC matches neither
 * calculator. The flags 0x40 (acknowledge) and 0x80 (response) share the command byte with the id,
 * so code comparing ids must strip or add them as the methods here do.
 */
using System;
using Daldemex.WTN.Utility;
using Daldemex.WTN.Command;

namespace Daldemex.WTN.Rs485 {
    [Serializable]
    public class Rs485Command {
        /// <summary>
        /// Ids are sent in the command byte. A response carries the id with COMMAND_RESPONSE set,
        /// as REQUEST_BASIC_STATE_RSP shows: 0x93 = 0x13 | 0x80.
        /// </summary>
        public enum CommandId : byte {
            TESTING_CMD				    = 0x10,
            DELAYED_TIME                = 0x11,
            CHANNEL_DELAY_TIME          = 0x12,
            REQUEST_BASIC_STATE		    = 0x13,
            REQUEST_BASIC_STATE_RSP		= 0x93,
            BASIC_STATE                 = 0x14,
            SET_TEAM                    = 0x15,
            SET_RADIO_CHANNEL           = 0x16,
            GAZ_BAUD_RATE               = 0x17,
            RS232_BAUD_RATE             = 0x18,
            RF_POWER                    = 0x19,
            PC_UPDATE                   = 0x1A,
            RF_UPDATE                   = 0x1B,
            EDGE_MODE                   = 0x1C,
            EVENT_MASK                  = 0x1D,
            SOCKETS_ENUMERATION         = 0x1E,
            SOCKETS_LISTENING           = 0x1F,
            PULSE_HOLD                  = 0x20,
            PULSE_HOLD_DETECTED         = 0x21,
            PROPAGATE_SETTINGS          = 0x22,
            FORWARD_COMMANDS            = 0x23,
            FORWARDED_COMMAND           = 0x24,
            SHOWMASK_COMMAND            = 0x25,
            REQUESTDATAMASK_COMMAND     = 0x26,
            RESPONSEDATAMASK_COMMAND    = 0x27,
            LEAVESOCKETMODE_COMMAND     = 0x28,
            REQUEST_ALIVE_MSG_COMMAND   = 0x29,
            PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND = 0x2B,
            ASSIGN_SOCKET_NUMBER_COMMAND  = 0x30,
            STARTEXTSYNC                = 0x31,
            EXTSYNC                     = 0x32,
            EXTSYNCSTARTED              = 0x33,
        };

        /// <summary>
        /// These values overlap CommandId values (both sets start at 0x11). ParseCommand only knows
        /// CommandId, so it cannot tell them apart by the byte alone.
        /// </summary>
        public enum OptiCommandId : byte {
            LEAVE_RS485_MODE            = 0x11,
        }

        public enum SJS2CommandId : byte {
            SOCKET_MODE_ANSWER_COMMAND  = 0x11,
            REQUEST_DATA_COMMAND        = 0x12,
            NO_DATA_COMMAND             = 0x13,
            REACTION_TIME_DATA_COMMAND  = 0x14,
            REQUEST_DECISION_DATA_COMMAND   = 0x15,
            DECISION_DATA_COMMAND           = 0x16,
            ALIVE_MESSAGE_COMMAND           = 0x17,
            GET_RUNNER_STATE_COMMAND        = 0x18,
            RUNNER_STATE_COMMAND            = 0x19
        };

        /// <summary>
        /// The envelope is the address byte, the command byte and the two CRC bytes, so payload
        /// length is total length minus 4.
        /// </summary>
        protected const int COMMAND_ENVELOP_SIZE = 4;
        public const byte DEFAULT_DEVICE_ADDR = 0;
        public const byte OPTIC_DEVICE_ADDR = 2;
        /// <summary>
        /// Flags OR-ed into the command byte: 0x80 marks a response and 0x40 an acknowledgement.
        /// </summary>
        public const byte COMMAND_RESPONSE = 0x80;
        public const byte COMMAND_ACKN = 0x40;

        protected const int ADDR_INDEX = 0;
        protected const int CMD_INDEX = 1;

        public byte Addr { get { return _data[ADDR_INDEX]; } }
        /// <summary>
        /// Cmd includes any flag bits. The protected setter writes into the frame, inside the span
        /// the CRC covers.
        /// </summary>
        public byte Cmd { get { return _data[CMD_INDEX]; } 
            protected set { _data[CMD_INDEX] = value; } }
        /// <summary>
        /// The CRC occupies the last two bytes. A frame therefore needs at least 2 bytes for this
        /// index and at least 4 for Payload.
        /// </summary>
        protected int CrcIndex { get { return _data.Length - 2; } }
        protected const int DataIndex = 2;

        /// <summary>
        /// The whole frame, CRC included. GetBytes hands out this array itself.
        /// </summary>
        protected byte[] _data;

        /// <summary>
        /// Both calculators are shared by all instances. HasValidChecksum tries both, while
        /// CalculateChecksum writes only the Msp430 result.
        /// </summary>
        private static CRC16Calculator _crcCalculatorDaldemex
            = new DaldemexCRC16Calculator();
        private static CRC16Calculator _crcCalculatorMsp430
            = CRC16CalculatorMsp430.CFDefault;

        /// <summary>
        /// Reads the two CRC bytes high byte first. CalculateChecksum stores the low byte first, so
        /// right after sealing, Crc returns the byte-swapped value: CRC 0x1234 is stored as 0x34,
        /// 0x12 and read back as 0x3412.
        /// </summary>
        public ushort Crc { get { 
                return (ushort)((_data[CrcIndex] << 8) | _data[CrcIndex + 1]); } }
        /// <summary>
        /// Returns a fresh copy of the bytes between the command byte and the CRC. A 7-byte frame
        /// gives 3 bytes, taken from offsets 2..4.
        /// </summary>
        public byte[] Payload { get {
                    byte[] data = new byte[_data.Length-COMMAND_ENVELOP_SIZE];
                    Array.Copy(_data, DataIndex, data, 0, data.Length);
                    return data;
            } }

        /// <summary>
        /// Without a payload the frame is Size bytes long. With one it is 4 + payload length, with
        /// the payload copied to offset 2; a 3-byte payload gives 7 bytes with the CRC at 5..6.
        /// Size calls the virtual PayloadSize, so a subclass override decides the length even here,
        /// before the subclass constructor body runs. The CRC bytes stay zero until
        /// CalculateChecksum is called.
        /// </summary>
        public Rs485Command(byte addr, CommandId cmd, byte[] payload = null) {
            if (payload == null) {
                _data = new byte[Size];
            }
            else {
                _data = new byte[COMMAND_ENVELOP_SIZE + payload.Length];
                Array.Copy(payload, 0, _data, DataIndex, payload.Length);
            }

            _data[ADDR_INDEX] = addr;
            _data[CMD_INDEX] = (byte)cmd;
        }

        /// <summary>
        /// Adds enlargePayLoadSize bytes on top of Size. A value of zero or less is ignored and
        /// gives a plain Size-byte frame.
        /// </summary>
        public Rs485Command(byte addr, CommandId cmd, Int32 enlargePayLoadSize) {
            if (enlargePayLoadSize <= 0) {
                _data = new byte[Size];
            }
            else {
                _data = new byte[Size + enlargePayLoadSize];
            }
            _data[ADDR_INDEX] = addr;
            _data[CMD_INDEX] = (byte)cmd;
        }

        /// <summary>
        /// Copies cmdData, so later changes to the caller's array do not affect this command. A
        /// null argument gives a zero-filled frame of Size bytes.
        /// </summary>
        public Rs485Command(byte[] cmdData = null) {
            if (cmdData == null) {
                _data = new byte[Size];
            }
            else {
                _data = new byte[cmdData.Length];
                Array.Copy(cmdData, _data, cmdData.Length);
            }
        }

        /// <summary>
        /// Returns the internal array, not a copy. Writing to it changes this command and can leave
        /// the stored CRC out of date.
        /// </summary>
        public byte[] GetBytes() {
			return _data;
		}

        /// <summary>
        /// The expected frame length for this type: 4 plus PayloadSize, which is 0 here and may be
        /// overridden by subclasses. It can differ from the length of _data for frames built with a
        /// payload or parsed from bytes.
        /// </summary>
        public int Size { get { return COMMAND_ENVELOP_SIZE + PayloadSize; } }
        protected virtual int PayloadSize { get { return 0; } }

        /// <summary>
        /// True only if the acknowledge bit is set and the frame has at least one payload byte. A
        /// bare 4-byte frame with 0x40 set does not count.
        /// </summary>
        private static bool IsAcknowledgedCmd(byte[] data) {
            if (((data[Rs485Command.CMD_INDEX] & COMMAND_ACKN) > 0) && (data.Length > COMMAND_ENVELOP_SIZE)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With untyped set to true, dispatch is skipped and a base Rs485Command is returned. Any
        /// exception while decoding is replaced by InvalidCommandPacketException; this includes
        /// null or too-short data and the switch's default case. The CRC check runs only after a
        /// command object exists, so a malformed frame reports the packet error rather than a CRC
        /// error.
        /// </summary>
        public static Rs485Command ParseCommand(byte[] data, bool untyped=false) {

            // This check runs before the try block, so the NotSupportedException reaches the
            // caller unwrapped.
            if (!BitConverter.IsLittleEndian) {
                throw new NotSupportedException(
                    "Only a System with little Endian is supported by now.");
            }
            Rs485Command command = null;
            try {
                byte cmd = data[Rs485Command.CMD_INDEX];

                // The acknowledge bit is removed only for choosing the type. For example, 0x53
                // with a payload maps to 0x13, REQUEST_BASIC_STATE. Without a payload, 0x53 keeps
                // the bit, is not a CommandId, and yields a base Rs485Command.
                if (IsAcknowledgedCmd(data)) {
                    cmd = (byte)(cmd & (~COMMAND_ACKN));
                }
                if (untyped) {
                    command = new Rs485Command(data);
                }
                else {
                    // Bytes not in CommandId, such as response ids other than 0x93, become plain
                    // Rs485Command objects rather than errors.
                    if (Enum.IsDefined(typeof(CommandId), cmd)) {
                        switch ((CommandId)cmd) {
                            case CommandId.TESTING_CMD:
                                command = new Rs485Command(data);
                                break;
                            case CommandId.DELAYED_TIME:
                                command = new DelayedTimeCommand(data);
                                break;
							case CommandId.CHANNEL_DELAY_TIME:
								command = new ChannelDelayTimeCommand(data);
								break;
							case CommandId.REQUEST_BASIC_STATE:
                                command = new RequestBasicStateCommand(data);
                                break;
							case CommandId.BASIC_STATE:
								command = new BasicStateCommand(data);
								break;
                            case CommandId.SET_TEAM:
								command = new SetTeamCommand(data);
								break;
                            case CommandId.SET_RADIO_CHANNEL:
								command = new SetRadioChannelCommand(data);
								break;
                            case CommandId.GAZ_BAUD_RATE:
                                command = new GazBaudrateCommand(data);
                                break;
                            case CommandId.RS232_BAUD_RATE:
                                command = new Rs232BaudrateCommand(data);
                                break;
                            case CommandId.RF_POWER:
                                command = new RFPowerCommand(data);
                                break;
                            case CommandId.PC_UPDATE:
                                command = new PCUpdateCommand(data);
                                break;
                            case CommandId.RF_UPDATE:
                                command = new RFUpdateCommand(data);
                                break;
                            case CommandId.EDGE_MODE:
                                command = new EdgeModeCommand(data);
                                break;
                            case CommandId.EVENT_MASK:
                                command = new EventMaskCommand(data);
                                break;
                            case CommandId.SOCKETS_LISTENING:
                                command = new SocketsListeningCommand(data);
                                break;
                            case CommandId.SOCKETS_ENUMERATION:
                                command = new SocketsEnumerationCommand(data);
                                break;
                            case CommandId.REQUEST_BASIC_STATE_RSP:
                                command = new BasicStateCommandResponse(data);
                                break;
                            case CommandId.PULSE_HOLD:
                                command = new SetPulseHoldCommand(data);
                                break;
                            case CommandId.PULSE_HOLD_DETECTED:
                                command = new PulseHoldDetectedCommand(data);
                                break;
                            case CommandId.PROPAGATE_SETTINGS:
                                command = new PropagateSettingsCommand(data);
                                break;
                            case CommandId.FORWARD_COMMANDS:
                                command = new ForwardCommands(data);
                                break;
                            case CommandId.FORWARDED_COMMAND:
                                command = new ForwardedCommand(data);
                                break;
                            case CommandId.SHOWMASK_COMMAND:
                                command = new ShowMaskCommand(data);
                                break;
                            case CommandId.REQUESTDATAMASK_COMMAND:
                                command = new RequestDataMaskCommand(data);
                                break;
                            case CommandId.RESPONSEDATAMASK_COMMAND:
                                command = new ResponseDataMaskCommand(data);
                                break;
                            case CommandId.LEAVESOCKETMODE_COMMAND:
                                command = new LeaveSocketModeCommand(data);
                                break;
                            case CommandId.REQUEST_ALIVE_MSG_COMMAND:
                                command = new RequestAliveMessageCommand(data);
                                break;
                            case CommandId.PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND:
                                command = new PrintTriggersOnChannelDataCommand(data);
                                break;
                            case CommandId.ASSIGN_SOCKET_NUMBER_COMMAND:
                                command = new AssignSocketNumberCommand(data);
                                break;
                            case CommandId.EXTSYNCSTARTED:
                                command = new StartedExternalSyncCommand(data);
                                break;
                            case CommandId.EXTSYNC:
                                command = new ExternalSyncCommand(data);
                                break;
                            case CommandId.STARTEXTSYNC:
                                command = new StartExternalSyncCommand(data);
                                break;
                            default:
                                // Every CommandId member has a case above, so this line is reached
                                // only if a member is added without one. The throw is then
                                // rewrapped by the catch below.
                                throw new InvalidCommandPacketException();
                        }
                    }
                    else {
                        command = new Rs485Command(data);
                    }
                }
                // Sets the acknowledge bit in the returned object's command byte, so IsAckowledged
                // reports it.
                if (IsAcknowledgedCmd(data)) {
                    command.SetAcknowledged(true);
                }
            }
            catch (Exception) {
                throw new InvalidCommandPacketException();
            }

            if (!command.HasValidChecksum()) {
                throw new InvalidCommandPacketCRCException();
            }

            return command;
        }

        /// <summary>
        /// Computes the CRC starting at offset 0 and ending where the CRC field begins, then stores
        /// it low byte first. Call this after the last change to the address, command or payload,
        /// SetAcknowledged included, or HasValidChecksum will fail.
        /// </summary>
        public void CalculateChecksum() {
            UInt16 crc = _crcCalculatorMsp430.CalcCRC16(_data, 0, CrcIndex);
            _data[CrcIndex] = (byte)(crc & 0xFF);
            _data[CrcIndex+1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Accepts the frame if its stored CRC equals the Daldemex or the Msp430 result in either
        /// byte order, four comparisons in all. This is what lets a frame sealed by
        /// CalculateChecksum pass even though Crc reads the bytes high first.
        /// </summary>
        public bool HasValidChecksum() {
            ushort a = _crcCalculatorDaldemex.CalcCRC16(_data, 0, CrcIndex);
            // Swaps the two bytes, so 0x1234 becomes 0x3412. mswap below does the same for the
            // Msp430 result.
            UInt16 aswap = (ushort)(((a << 8) & 0xFF00) | ((a >> 8)) & 0xFF);
            ushort m = _crcCalculatorMsp430.CalcCRC16(_data, 0, CrcIndex);
            UInt16 mswap  = (ushort)(((m << 8) & 0xFF00) | ((m >> 8)) & 0xFF);
            return ((a == Crc) || (aswap == Crc) || (m == Crc) || (mswap == Crc));
        }

		/// <summary>
		/// Cmd is cast to CommandId with its flag bits still set, so an acknowledged or unknown id
		/// prints as a number.
		/// </summary>
		public override string ToString() {
			return String.Format("Addr: 0x{0:x2}, Cmd: {1}, CRC: 0x{2:x4} [{3}]",
			    Addr, (CommandId)Cmd, Crc, this.HasValidChecksum());
		}

        /// <summary>
        /// Sets or clears only bit 0x40 of the command byte, leaving the id and the response bit
        /// unchanged.
        /// </summary>
        public void SetAcknowledged(bool acknowledge) {
            if (acknowledge) {
                Cmd |= COMMAND_ACKN;
            }
            else {
                Cmd = (byte)(Cmd & ~COMMAND_ACKN);
            }
        }

        public bool IsAckowledged() {
            return ((Cmd & COMMAND_ACKN) > 0);
        }

        /// <summary>
        /// True when this command byte equals the request's command byte with 0x80 set: request
        /// 0x13 matches response 0x93. The acknowledge bit is compared too, so an acknowledged
        /// request 0x53 matches only 0xD3. A null request gives false.
        /// </summary>
        public bool IsResponseFor(Rs485Command requestedCommand) {
            if (requestedCommand != null) {
                return ((requestedCommand.Cmd | COMMAND_RESPONSE) == this.Cmd);
            }
            return false;
        }

	}
}
