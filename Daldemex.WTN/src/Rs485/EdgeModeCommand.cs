/*
 * One-byte command that stores an EdgeMode as a raw byte at DataIndex; the parsing constructor
 * only fixes the id, and the value constructor also writes the mode.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class EdgeModeCommand : Rs485Command
	{
		private enum Index {
			EdgeMode = 0 + DataIndex,
		}
		protected override int	PayloadSize => 1;
		public EdgeMode				EdgeMode {
			get {
				// Cast without a range check, so any received byte comes back as that numeric
				// EdgeMode.
				return (EdgeMode) this._data[(int) Index.EdgeMode];
			}
			set {
				this._data[(int) Index.EdgeMode] = (byte) value;
			}
		}

		// constructor for serialization
		public EdgeModeCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.EDGE_MODE;
		}

		public EdgeModeCommand(byte addr, EdgeMode mode) : base(addr, CommandId.EDGE_MODE)
		{
			this.EdgeMode = mode;
		}

		public override string ToString()
		{
			return base.ToString () + string.Format (", EdgeMode: {0}", this.EdgeMode);
		}
	}
}
