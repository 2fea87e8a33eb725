/*
 * Builds and parses the RS-485 command that pairs a compressed address with a 32-bit socket
 * number, both stored after DataIndex in the shared _data buffer. The parsing constructor rebuilds
 * the address object from the raw bytes. The value constructor writes the socket number and copies
 * the address bytes into the buffer itself.
 */
using System;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class AssignSocketNumberCommand : Rs485Command
	{
		private enum Index {
			CompressedAddress		= 0 + DataIndex,
			/// <summary>
			/// Inside this enum the member CompressedAddress hides the type, so the type's Size is
			/// reached through Network. The socket number starts right after the address bytes, and
			/// PayloadSize 9 has to cover both fields.
			/// </summary>
			SocketNumber			= CompressedAddress + Network.CompressedAddress.Size,
		}
		protected override int	PayloadSize => 9;
		/// <summary>
		/// Held apart from the buffer, so assigning it writes no bytes; the value constructor
		/// copies the address in explicitly.
		/// </summary>
		public CompressedAddress	CompressedExtAddr { get; set; }
		public UInt32				SocketNumber { 
			get {
				// BitConverter reads the four bytes in machine byte order, and the setter writes
				// them back the same way.
				return BitConverter.ToUInt32(this._data, (int) Index.SocketNumber);
			}
			set {
				Array.Copy(BitConverter.GetBytes(value), 0, this._data, (int) Index.SocketNumber, 4);
			}
		}

		// constructor for serialization
		public AssignSocketNumberCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.ASSIGN_SOCKET_NUMBER_COMMAND;
			// With no buffer there are no address bytes to parse, so CompressedExtAddr stays null.
			if (cmdData != null)
				this.CompressedExtAddr = new CompressedAddress(cmdData, (int) Index.CompressedAddress);
		}

		public AssignSocketNumberCommand(byte addr, string hexCompressedAddress, UInt32 socketNumber) : base(addr, CommandId.ASSIGN_SOCKET_NUMBER_COMMAND)
		{
			this.SocketNumber	= socketNumber;
			this.CompressedExtAddr = new CompressedAddress(hexCompressedAddress);
			// Needed because CompressedExtAddr is not buffer-backed; without this copy the frame
			// would carry no address bytes.
			Array.Copy(this.CompressedExtAddr.GetDataArray(), 0, this._data, (int) Index.CompressedAddress, CompressedAddress.Size);
		}
	}
}
