/*
 * Empty-payload command addressed by default to OPTIC_DEVICE_ADDR, with its id cast from
 * OptiCommandId into CommandId.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class OptiLeaveRs485ModeCommand : Rs485Command
	{
		protected override int	PayloadSize => 0;

		public OptiLeaveRs485ModeCommand(byte addr = OPTIC_DEVICE_ADDR) : base(addr, (CommandId) OptiCommandId.LEAVE_RS485_MODE)
		{}
	}
}
