/*
 * Four-byte payload: a 16-bit interval followed by two event-mask bytes, each read or written in
 * place. The parsing constructor sets only the id, so every field reflects the received bytes.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class EventMaskCommand : Rs485Command
	{
		/// <summary>
		/// Interval takes two bytes, so Events1 is at +2 and Events2 at +3, four bytes in all.
		/// </summary>
		private enum Index {
			Interval = 0 + DataIndex,
			Events1 = Interval + 2,
			Events2 = Interval + 3
		}
		protected override int	PayloadSize		=> 4;
		public ushort			Interval {
			get {
				// Machine byte order, both on read and when the setter writes through
				// BitConverter.GetBytes.
				return BitConverter.ToUInt16(this._data, (int) Index.Interval);
			}
			set {
				Array.Copy(BitConverter.GetBytes(value), 0, this._data, (int) Index.Interval, 2);
			}
		}
		public EventMask1			Events1 { 
			get {
				return (EventMask1) this._data[(int) Index.Events1];
			}
			set {
				this._data[(int) Index.Events1] = (byte) value;
			}
		}
		public EventMask2			Events2 { 
			get {
				return (EventMask2) this._data[(int) Index.Events2];
			}
			set {
				this._data[(int) Index.Events2] = (byte) value;
			}
		}

		public EventMaskCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.EVENT_MASK;
		}

		public EventMaskCommand(byte addr, ushort interval, EventMask1 events1, EventMask2 events2) : base(addr, CommandId.EVENT_MASK)
		{
			this.Interval = interval;
			this.Events1 = events1;
			this.Events2 = events2;
		}

		public override string ToString()
		{
			// Interval is not included in the text.
			return base.ToString () + string.Format (", Events1: {0}, Events2: {1}", this.Events1, this.Events2);
		}

	}
}
