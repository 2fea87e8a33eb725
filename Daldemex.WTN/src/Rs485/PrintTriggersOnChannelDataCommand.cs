/*
 * One-byte command whose channel mask keeps only the low five bits, on both read and write.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class PrintTriggersOnChannelDataCommand : Rs485Command
	{
		private enum Index {
			ChannelMask = 0 + DataIndex
		}
		protected override int	PayloadSize		=> 1;
		public byte				ChannelMask {
			get {
				// For example, writing 0xFF stores 0x1F (31); masking on read also hides any high
				// bits in received data.
				return (byte) (this._data[(int) Index.ChannelMask] & 0x1F);
			}
			set {
				this._data[(int) Index.ChannelMask] = (byte) (value & 0x1F);
			}
		}

		// constructor for serialization
		public PrintTriggersOnChannelDataCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND;
		}

		/// <summary>
		/// Leaves the mask byte as the base prepared it.
		/// </summary>
		public PrintTriggersOnChannelDataCommand(byte addr) : base(addr, CommandId.PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND)
		{}
	}
}
