/*
 * One-byte baud-rate command whose setter rejects values above 52 unless the private
 * AllowInvalidValues flag is on.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class GazBaudrateCommand : Rs485Command
	{
		private enum Index {
			Baudrate = 0 + DataIndex,
		}
		protected override int	PayloadSize => 1;
		public Baudrate			Baudrate { 
			get {
				return (Baudrate) this._data[(int) Index.Baudrate];
			}
			set {
				// For example, 52 is stored, while 53 throws ArgumentException unless allowed.
				// Parsed commands keep the flag false, so assigning a value above 52 to them
				// throws.
				if (this.AllowInvalidValues || (byte) value <= 52)
					this._data[(int) Index.Baudrate] = (byte) value;
				else
					throw new ArgumentException();
			}
		}

		private bool AllowInvalidValues { get; set; }

		// constructor for serialization
		public GazBaudrateCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.GAZ_BAUD_RATE;
		}

		public GazBaudrateCommand(byte addr, Baudrate baudrate, bool allowInvalidValues = false) : base(addr, CommandId.GAZ_BAUD_RATE)
		{
			// Must precede the Baudrate assignment, or the check runs with the flag still false.
			this.AllowInvalidValues = allowInvalidValues;
			this.Baudrate = baudrate;
		}

		public override string ToString()
		{
			return base.ToString () + string.Format (", Baudrate: {0}", this.Baudrate);
		}
	}
}
