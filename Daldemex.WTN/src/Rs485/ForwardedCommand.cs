/*
 * Read-only view of a received frame: source address, radius, sequence number, options, group,
 * endpoint, cid and a length-prefixed content block. Every getter decodes from _data on each call.
 * Only a parsing constructor exists, so all values come from the buffer handed to the base.
 */
using System;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class ForwardedCommand : Rs485Command
	{
		/// <summary>
		/// The fixed part is CompressedAddress.Size plus eight bytes; Content starts after Len and
		/// runs for Len bytes.
		/// </summary>
		private enum Index {
			SrcNodeAddr		= 0 + DataIndex,
			Radius 			= SrcNodeAddr + CompressedAddress.Size,
			SrcSeqNr		= Radius + 1,
			Options			= SrcSeqNr + 2,
			GroupId			= Options + 1,
			Endpoint		= GroupId + 1,
			Cid				= Endpoint + 1,
			Len				= Cid + 1,
			Content			= Len + 1
		}
		/// <summary>
		/// Returns 13 whatever Len holds.
		/// </summary>
		protected override int	PayloadSize {
			get {
				return 13;
			}
		}
		/// <summary>
		/// Builds a new CompressedAddress from the buffer on each read.
		/// </summary>
		public CompressedAddress SrcNodeAddr {
			get {
				return new CompressedAddress (this._data, (int)Index.SrcNodeAddr);
			}
		}
		public byte				Radius {
			get {
				return this._data[(int) Index.Radius];
			}
		}
		public ushort			SrcSeqNr {
			get {
				// Two bytes in machine byte order.
				return BitConverter.ToUInt16(this._data, (int) Index.SrcSeqNr);
			}
		}
		public byte				Options {
			get {
				return this._data[(int) Index.Options];
			}
		}
		public byte				GroupId {
			get {
				return this._data[(int) Index.GroupId];
			}
		}
		public byte				Endpoint { 
			get {
				return this._data[(int) Index.Endpoint];
			}
		}
		public byte				Cid { 
			get {
				return this._data[(int) Index.Cid];
			}
		}
		public byte				Len { 
			get {
				return this._data[(int) Index.Len];
			}
		}
		public byte[]			Content {
			get {
				// Allocates a fresh copy on each call, so callers may change it. A Len of 0 gives
				// an empty array. If the buffer holds fewer than Len bytes past Index.Content,
				// Array.Copy throws.
				byte[] content = new byte[this.Len];
				Array.Copy (this._data, (int) Index.Content, content, 0, this.Len);
				return content;
			}
		}

		// constructor for serialization
		public ForwardedCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.FORWARDED_COMMAND;
		}

		public override string ToString()
		{
			// Len and Content are not printed; GroupId and Endpoint get a Dest prefix in the
			// labels.
			return base.ToString () + string.Format (", SrcNodeAddr: {0}, Radius: {1:x2}, SrcSeqNr: {2:x2}, Options: {3:x2}, DestGroupId: {4:x2}, DestEndpoint: {5:x2}, Cid: {6:x2}",
				SrcNodeAddr, Radius, SrcSeqNr, Options, GroupId, Endpoint, Cid
			);
		}
	}
}
