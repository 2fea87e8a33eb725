/*
 * Four-byte command carrying an endpoint, a cid and an enable flag; the fourth byte, Rfu, has no
 * property, and the value constructor writes the other three in place.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class ForwardCommands : Rs485Command
	{
		private enum Index {
			Endpoint = 0 + DataIndex,
			Cid = Endpoint + 1,
			Enable = Endpoint + 2,
			Rfu = Endpoint + 3
		}
		protected override int	PayloadSize => 4;
		public bool				Enable { 
			get {
				// Any nonzero byte reads as true; writes store only 0 or 1.
				return this._data[(int) Index.Enable] != 0;
			}
			set {
				this._data[(int) Index.Enable] = (byte) (value ? 1 : 0);
			}
		}
		public byte				Endpoint {
			get {
				return this._data[(int) Index.Endpoint];
			}
			set {
				this._data[(int) Index.Endpoint] = value;
			}
		}
		public byte				Cid {
			get {
				return this._data[(int) Index.Cid];
			}
			set {
				this._data[(int) Index.Cid] = value;
			}
		}

		// constructor for serialization
		public ForwardCommands(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.FORWARD_COMMANDS;
		}

		public ForwardCommands(byte addr, byte endpoint, byte cid, bool enable) : base(addr, CommandId.FORWARD_COMMANDS)
		{
			this.Endpoint = endpoint;
			this.Cid = cid;
			this.Enable = enable;
		}

		public override string ToString()
		{
			// Endpoint and Cid print as two hex digits.
			return base.ToString () + string.Format (", Endpoint: {0:x2}, Cid: {1:x2}, Enable: {2}", this.Endpoint, this.Cid, this.Enable);
		}
	}
}
