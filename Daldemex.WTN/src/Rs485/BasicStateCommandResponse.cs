/*
 * Reuses the BasicStateCommand layout under the REQUEST_BASIC_STATE_RSP id. Its parsing
 * constructor repeats the length check and the trailing-word copy after the base constructor, then
 * replaces the BASIC_STATE id the base set. The value constructor goes through the protected base
 * constructor with the response id.
 */
using System;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class BasicStateCommandResponse : BasicStateCommand
	{
		// constructor for serialization
		public BasicStateCommandResponse(byte[] cmdData = null) : base(cmdData)
		{
			// The base call already ran this same check, so a bad length has thrown before this
			// body runs; this second pass stores the same values again.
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
				this.DeviceType = (Network.DeviceType.DeviceTypeId)this.DeviceTypeValue;
				this.RFU = this.RFUValue;
			}
			// Has to come last to replace the BASIC_STATE id assigned in the base constructor.
			this.Cmd			= (byte) CommandId.REQUEST_BASIC_STATE_RSP;
		}

		public BasicStateCommandResponse(byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate) : base(CommandId.REQUEST_BASIC_STATE_RSP, addr, nrOfConnectedWtns, nrOfWtnsInTeam, nrOfWtnsInOtherTeams, eventsOccurred, synchronized, edgeMode, pcUpdate, rfUpdateOngoing, lqi, rssi, team, radioChannel, rfPower, gazBaudrate, rs232Baudrate)
		{}
	}
}
