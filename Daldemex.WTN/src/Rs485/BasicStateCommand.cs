/*
 * Maps a fixed device-state layout onto the shared _data buffer: two version bytes, twenty
 * counters, one flag byte whose bits back five typed properties, radio and serial settings, and
 * two trailing 16-bit words. Every buffer-backed property reads and writes its byte in place, so
 * parsed and built commands share one representation. The parsing constructor accepts a full frame
 * or one exactly four bytes shorter that lacks the trailing words. It copies those words into the
 * DeviceType and RFU auto-properties. The protected constructor lets a subclass fill the same
 * layout under another command id.
 */
using System;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class BasicStateCommand : Rs485Command
	{
		/// <summary>
		/// Offsets count from DataIndex, one byte each, up to DeviceType at +30, which is two bytes
		/// wide. RFU therefore sits at +32 and ends at +34, matching PayloadSize. Most entries are
		/// written as MajorVersion + n, so inserting a field means renumbering every later entry by
		/// hand.
		/// </summary>
		private enum Index
		{
			MajorVersion 					= 0 + DataIndex,
			MinorVersion 					= MajorVersion + 1,
			NumberOfConnectedWTNs				= MajorVersion + 2,
			NumberOfWTNsInTeam				= MajorVersion + 3,
			NumberOfWTNsInOtherTeams			= MajorVersion + 4,
			NumberOfSerialDataPkgs				= MajorVersion + 5,
			NumberOfGazPkgs					= MajorVersion + 6,
			NumberOfSocketEnumerations			= MajorVersion + 7,
			NumberOfRemotingCmds				= MajorVersion + 8,
			NumberOfMaintenanceCmds				= MajorVersion + 9,
			NumberOfChannelDataPkgs				= MajorVersion + 10,
			NumberOfOldVersionDetectedPkgs		= MajorVersion + 11,
			NumberOfC4 						= MajorVersion + 12,
			NumberOfC3 						= MajorVersion + 13,
			NumberOfC2 						= MajorVersion + 14,
			NumberOfC1 						= MajorVersion + 15,
			NumberOfC0 						= MajorVersion + 16,
			NumberOfSyncStateChanges			= MajorVersion + 17,
			NumberOfWriteMemoryCmds				= MajorVersion + 18,
			NumberOfLQIRssiChanges				= MajorVersion + 19,
			NumberOfMemberCountChanges			= MajorVersion + 20,
			NumberOfSettingsChanged				= MajorVersion + 21,
			Flags 						= MajorVersion + 22,
			Lqi 							= MajorVersion + 23,
			Rssi							= MajorVersion + 24,
			Team							= MajorVersion + 25,
			RadioChannel 					= MajorVersion + 26,
			RFPower						= MajorVersion + 27,
			GazBaudrate 					= MajorVersion + 28,
			Rs232Baudrate					= MajorVersion + 29,
			DeviceType						= MajorVersion + 30,
			RFU 							= DeviceType + 2,
		}

		/// <summary>
		/// Bit positions inside the single byte at Index.Flags; bits 5 to 7 have no name and are
		/// left alone by every setter here.
		/// </summary>
		[Flags]
		private enum Flags : byte
		{
			Synchronized 				= 1 << 0,
			TwoEdgeMode 				= 1 << 1,
			PcUpdade 					= 1 << 2,
			RfUpdateOngoing 			= 1 << 3,
			CompatilityMode				= 1 << 4,
		}
		protected override int			PayloadSize => 34;
		
		public byte 					MajorVersion {
			get {
				return this._data[(int) Index.MajorVersion];
			}
			set {
				this._data[(int) Index.MajorVersion] = value;
			}
		}
		public byte 					MinorVersion {
			get {
				return this._data[(int) Index.MinorVersion];
			}
			set {
				this._data[(int) Index.MinorVersion] = value;
			}
		}
		public byte 					NumberOfConnectedWTNs {
			get {
				return this._data[(int) Index.NumberOfConnectedWTNs];
			}
			set {
				this._data[(int) Index.NumberOfConnectedWTNs] = value;
			}
		}
		public byte 					NumberOfWTNsInTeam {
			get {
				return this._data[(int) Index.NumberOfWTNsInTeam];
			}
			set {
				this._data[(int) Index.NumberOfWTNsInTeam] = value;
			}
		}
		public byte 					NumberOfWTNsInOtherTeams {
			get {
				return this._data[(int) Index.NumberOfWTNsInOtherTeams];
			}
			set {
				this._data[(int) Index.NumberOfWTNsInOtherTeams] = value;
			}
		}
		/// <summary>
		/// The counters from here to NumberOfSettingsChanged are private, so within this class only
		/// ToString reads them.
		/// </summary>
		private byte					NumberOfSerialDataPkgs {
			get {
				return this._data[(int) Index.NumberOfSerialDataPkgs];
			}
			set {
				this._data[(int) Index.NumberOfSerialDataPkgs] = value;
			}
		}
		private byte					NumberOfGazPkgs {
			get {
				return this._data[(int) Index.NumberOfGazPkgs];
			}
			set {
				this._data[(int) Index.NumberOfGazPkgs] = value;
			}
		}
		private byte					NumberOfSocketEnumerations {
			get {
				return this._data[(int) Index.NumberOfSocketEnumerations];
			}
			set {
				this._data[(int) Index.NumberOfSocketEnumerations] = value;
			}
		}
		private byte					NumberOfRemotingCmds {
			get {
				return this._data[(int) Index.NumberOfRemotingCmds];
			}
			set {
				this._data[(int) Index.NumberOfRemotingCmds] = value;
			}
		}
		private byte					NumberOfMainteanceCmds {
			get {
				return this._data[(int) Index.NumberOfMaintenanceCmds];
			}
			set {
				this._data[(int) Index.NumberOfMaintenanceCmds] = value;
			}
		}
		private byte					NumberOfChannelDataPkgs {
			get {
				return this._data[(int) Index.NumberOfChannelDataPkgs];
			}
			set {
				this._data[(int) Index.NumberOfChannelDataPkgs] = value;
			}
		}
		private byte NumberOfOldVersionDetectedPkgs {
			get {
				return this._data[(int) Index.NumberOfOldVersionDetectedPkgs];
			}
			set {
				this._data[(int) Index.NumberOfOldVersionDetectedPkgs] = value;
			}
		}
		private byte					NumberOfC4 {
			get {
				return this._data[(int) Index.NumberOfC4];
			}
			set {
				this._data[(int) Index.NumberOfC4] = value;
			}
		}
		private byte					NumberOfC3 {
			get {
				return this._data[(int) Index.NumberOfC3];
			}
			set {
				this._data[(int) Index.NumberOfC3] = value;
			}
		}
		private byte					NumberOfC2 {
			get {
				return this._data[(int) Index.NumberOfC2];
			}
			set {
				this._data[(int) Index.NumberOfC2] = value;
			}
		}
		private byte					NumberOfC1 {
			get {
				return this._data[(int) Index.NumberOfC1];
			}
			set {
				this._data[(int) Index.NumberOfC1] = value;
			}
		}
		private byte					NumberOfC0 {
			get {
				return this._data[(int) Index.NumberOfC0];
			}
			set {
				this._data[(int) Index.NumberOfC0] = value;
			}
		}
		private byte					NumberOfSyncStateChanges {
			get {
				return this._data[(int) Index.NumberOfSyncStateChanges];
			}
			set {
				this._data[(int) Index.NumberOfSyncStateChanges] = value;
			}
		}
		private byte					NumberOfWriteMemoryCmds {
			get {
				return this._data[(int) Index.NumberOfWriteMemoryCmds];
			}
			set {
				this._data[(int) Index.NumberOfWriteMemoryCmds] = value;
			}
		}
		private byte					NumberOfLQIRssiChanges {
			get {
				return this._data[(int) Index.NumberOfLQIRssiChanges];
			}
			set {
				this._data[(int) Index.NumberOfLQIRssiChanges] = value;
			}
		}
		private byte					NumberOfMemberCountChanges {
			get {
				return this._data[(int) Index.NumberOfMemberCountChanges];
			}
			set {
				this._data[(int) Index.NumberOfMemberCountChanges] = value;
			}
		}
		private byte					NumberOfSettingsChanged {
			get {
				return this._data[(int) Index.NumberOfSettingsChanged];
			}
			set {
				this._data[(int) Index.NumberOfSettingsChanged] = value;
			}
		}
		private Flags					FlagsValue {
			get {
				return (Flags) this._data[(int) Index.Flags];
			}
		}
		/// <summary>
		/// A set bit 0 reads as remotely and a clear one as locally; the other bits of the flag
		/// byte do not affect the result.
		/// </summary>
		public SynchronizationState		Synchronized {
			get {
				if ((this._data[(int) Index.Flags] & (byte) Flags.Synchronized) == (byte) Flags.Synchronized)
					return SynchronizationState.remotely;

				return SynchronizationState.locally;
			}
			set {
				// Setting ORs the bit in; any other value clears it with an AND of the inverted
				// mask, so the other flags are kept. For example, a flag byte of 0x05 set to
				// locally becomes 0x04.
				if (value == SynchronizationState.remotely)
					this._data[(int) Index.Flags] |= (byte) Flags.Synchronized;
				else
					this._data[(int) Index.Flags] = (byte) (this._data[(int) Index.Flags] & (byte) ~Flags.Synchronized);
			}
		}
		/// <summary>
		/// Same single-bit pattern on bit 1; any value other than TwoEdgesMode clears the bit.
		/// </summary>
		public EdgeMode					EdgeMode {
			get {
				if ((this._data[(int) Index.Flags] & (byte) Flags.TwoEdgeMode) == (byte) Flags.TwoEdgeMode)
					return EdgeMode.TwoEdgesMode;

				return EdgeMode.OneEdgeMode;
			}
			set {
				if (value == EdgeMode.TwoEdgesMode)
					this._data[(int) Index.Flags] |= (byte) Flags.TwoEdgeMode;
				else
					this._data[(int) Index.Flags] = (byte) (this._data[(int) Index.Flags] & (byte) ~Flags.TwoEdgeMode);
			}
		}
		/// <summary>
		/// Same pattern on bit 2; Off or any other value clears it.
		/// </summary>
		public OnOff					PcUpdate {
			get {
				if ((this._data[(int) Index.Flags] & (byte) Flags.PcUpdade) == (byte) Flags.PcUpdade)
					return OnOff.On;

				return OnOff.Off;
			}
			set {
				if (value == OnOff.On)
					this._data[(int) Index.Flags] |= (byte) Flags.PcUpdade;
				else
					this._data[(int) Index.Flags] = (byte) (this._data[(int) Index.Flags] & (byte) ~Flags.PcUpdade);
			}
		}
		/// <summary>
		/// Same pattern on bit 3.
		/// </summary>
		public OnOff					RfUpdateOngoing {
			get {
				if ((this._data[(int) Index.Flags] & (byte) Flags.RfUpdateOngoing) == (byte) Flags.RfUpdateOngoing)
					return OnOff.On;

				return OnOff.Off;
			}
			set {
				if (value == OnOff.On)
					this._data[(int) Index.Flags] |= (byte) Flags.RfUpdateOngoing;
				else
					this._data[(int) Index.Flags] = (byte) (this._data[(int) Index.Flags] & (byte) ~Flags.RfUpdateOngoing);
			}
		}
		/// <summary>
		/// Bit 4, exposed as a plain bool rather than an enum; no value-constructor argument sets
		/// it.
		/// </summary>
		public bool 					CompatibilityMode
		{
			get
			{
				return (this._data[(int)Index.Flags] & (byte)Flags.CompatilityMode) == (byte)Flags.CompatilityMode;
			}
			set
			{
				if (value == true)
					this._data[(int)Index.Flags] |= (byte)Flags.CompatilityMode;
				else
					this._data[(int)Index.Flags] = (byte)(this._data[(int)Index.Flags] & (byte)~Flags.CompatilityMode);
			}

		}
		public byte						Lqi {
			get {
				return this._data[(int) Index.Lqi];
			}
			set {
				this._data[(int) Index.Lqi] = value;
			}
		}
		public byte						Rssi {
			get {
				return this._data[(int) Index.Rssi];
			}
			set {
				this._data[(int) Index.Rssi] = value;
			}
		}
		/// <summary>
		/// The enum properties from here on cast a single buffer byte with no range check, so an
		/// out-of-range received byte still comes back as that numeric enum value.
		/// </summary>
		public Team						Team {
			get {
				return (Team) this._data[(int) Index.Team];
			}
			set {
				this._data[(int) Index.Team] = (byte) value;
			}
		}
		public RadioChannel				RadioChannel {
			get {
				return (RadioChannel) this._data[(int) Index.RadioChannel];
			}
			set {
				this._data[(int) Index.RadioChannel] = (byte) value;
			}
		}
		public RFPower					RFPower {
			get {
				return (RFPower) this._data[(int) Index.RFPower];
			}
			set {
				this._data[(int) Index.RFPower] = (byte) value;
			}
		}
		/// <summary>
		/// Unlike GazBaudrateCommand.Baudrate, this setter does not check the value.
		/// </summary>
		public Baudrate					GazBaudrate {
			get {
				return (Baudrate) this._data[(int) Index.GazBaudrate];
			}
			set {
				this._data[(int) Index.GazBaudrate] = (byte) value;
			}
		}
		public Baudrate					Rs232Baudrate {
			get
			{
				return (Baudrate)this._data[(int)Index.Rs232Baudrate];
			}
			set
			{
				this._data[(int)Index.Rs232Baudrate] = (byte)value;
			}
		}
		/// <summary>
		/// This auto-property is separate from the two buffer bytes; it is filled only by the
		/// constructors, from the buffer unless it is the shorter one, and is not written back when set.
		/// </summary>
		public DeviceType.DeviceTypeId	DeviceType { get; set; }
		/// <summary>
		/// Raw two-byte buffer view of the device type, in machine byte order; the parsing
		/// constructors copy it into DeviceType.
		/// </summary>
		protected ushort DeviceTypeValue
		{
			get
			{
				return BitConverter.ToUInt16(this._data, (int)Index.DeviceType);
			}
			set
			{
				Array.Copy(BitConverter.GetBytes(value), 0, this._data, (int)Index.DeviceType, 2);
			}
		}
		/// <summary>
		/// Set by the parsing constructors, to 0 for the short frame or otherwise from RFUValue;
		/// later assignments do not reach the buffer.
		/// </summary>
		public ushort 					RFU { get; set; }
		protected ushort RFUValue
		{
			get
			{
				return BitConverter.ToUInt16(this._data, (int)Index.RFU);
			}
			set
			{
				Array.Copy(BitConverter.GetBytes(value), 0, this._data, (int)Index.RFU, 2);
			}
		}

		// constructor for serialization
		public BasicStateCommand(byte[] cmdData = null) : base(cmdData)
		{
			// A null buffer or an exact full-length frame takes the else branch. A frame exactly 4
			// bytes short, with a 30-byte payload and no DeviceType or RFU, gets UNKOWN and 0. Any
			// other length throws ArgumentException; for example, with a payload of 34, an
			// envelope plus 31 bytes throws.
			if (cmdData != null && cmdData.Length != this.PayloadSize + COMMAND_ENVELOP_SIZE)
			{
				if (cmdData.Length == this.PayloadSize + COMMAND_ENVELOP_SIZE - 4)
				{
					this.DeviceType = Network.DeviceType.DeviceTypeId.UNKOWN;
					this.RFU = 0;
				}
				else
				{
					throw new ArgumentException();
				}
			}
			else
			{
				// Reads the trailing words from the buffer; for a null argument that is whatever
				// buffer the base constructor prepared.
				this.DeviceType = (Network.DeviceType.DeviceTypeId)this.DeviceTypeValue;
				this.RFU = this.RFUValue;
			}

			// Overwrites the Cmd the base constructor left, so this class always reports
			// BASIC_STATE; subclasses overwrite it again.
			this.Cmd = (byte) CommandId.BASIC_STATE;
		}

		/// <summary>
		/// Shared by the public constructor and BasicStateCommandResponse. It writes the three team
		/// counts, four flag bits, link quality and the radio and serial bytes. Versions, event
		/// counters, CompatibilityMode and the trailing words stay as the base buffer holds them,
		/// and DeviceType and RFU stay at their defaults.
		/// </summary>
		protected BasicStateCommand(CommandId commandId, byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate) : base(addr, commandId)
		{
			this.NumberOfConnectedWTNs	= nrOfConnectedWtns;
			this.NumberOfWTNsInTeam		= nrOfWtnsInTeam;
			this.NumberOfWTNsInOtherTeams = nrOfWtnsInOtherTeams;
			this.Synchronized			= synchronized;
			this.EdgeMode				= edgeMode;
			this.PcUpdate				= pcUpdate;
			this.RfUpdateOngoing		= rfUpdateOngoing;
			this.Lqi					= lqi;
			this.Rssi					= rssi;
			this.Team					= team;
			this.RadioChannel			= radioChannel;
			this.RFPower				= rfPower;
			this.GazBaudrate			= gazBaudrate;
			this.Rs232Baudrate			= rs232Baudrate;
		}

		/// <summary>
		/// Fixes the command id to BASIC_STATE and forwards every other argument unchanged.
		/// </summary>
		public BasicStateCommand(byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate) : this(CommandId.BASIC_STATE, addr, nrOfConnectedWtns, nrOfWtnsInTeam, nrOfWtnsInOtherTeams, eventsOccurred, synchronized, edgeMode, pcUpdate, rfUpdateOngoing, lqi, rssi, team, radioChannel, rfPower, gazBaudrate, rs232Baudrate)
		{}

		/// <summary>
		/// Thirty-six placeholders in property order, with MinorVersion printed as two hex digits.
		/// DeviceType and RFU come from the auto-properties, not the buffer, so they show what the
		/// constructor captured.
		/// </summary>
		public override string ToString()
		{
			return base.ToString () + string.Format (
				", MajorVersion: {0}, MinorVersion: 0x{1:x2}, NumberOfConnectedWtns: {2}, NumberOfWtnsInTeam: {3}, NumberOfWtnsInOtherTeams: {4}, NumberOfSerialDataPkg: {5}, NumberOfGazPkgs: {6}, NumberOfSocketEnumerations: {7}, NumberOfRemotingCmds: {8}, NumberOfMainteanceCmds: {9}, NumberOfChannelDataPkgs: {10}, NumberOfOldVersionDetectedPkgs: {11}, NumberOfC4: {12}, NumberOfC3: {13}, NumberOfC2: {14}, NumberOfC1: {15}, NumberOfC0: {16}, NumberOfSyncStateChanges: {17}, NumberOfWriteMemoryCmds: {18}, NumberOfLQIRssiChanges: {19}, NumberOfMemberCountChanges: {20}, NumberOfSettingsChanged: {21}, Synchronized: {22}, EdgeMode: {23}, PcUpdate: {24}, RfUpdateOngoing: {25}, CompatibilityMode: {26}, Lqi: {27}, Rssi: {28}, Team: {29}, RadioChannel: {30}, RFPower: {31}, GazBaudrate: {32}, Rs232Baudrate: {33}, DeviceType: {34}, RFU: {35}",
				MajorVersion, MinorVersion, NumberOfConnectedWTNs, NumberOfWTNsInTeam, NumberOfWTNsInOtherTeams, NumberOfSerialDataPkgs, NumberOfGazPkgs, NumberOfSocketEnumerations, NumberOfRemotingCmds, NumberOfMainteanceCmds, NumberOfChannelDataPkgs, NumberOfOldVersionDetectedPkgs, NumberOfC4, NumberOfC3, NumberOfC2, NumberOfC1, NumberOfC0, NumberOfSyncStateChanges, NumberOfWriteMemoryCmds, NumberOfLQIRssiChanges, NumberOfMemberCountChanges, NumberOfSettingsChanged, this.Synchronized, this.EdgeMode, this.PcUpdate, this.RfUpdateOngoing, this.CompatibilityMode, this.Lqi, this.Rssi, this.Team, this.RadioChannel, this.RFPower, this.GazBaudrate, this.Rs232Baudrate, Network.DeviceType.ToString(this.DeviceType), this.RFU);
		}
	}
}
