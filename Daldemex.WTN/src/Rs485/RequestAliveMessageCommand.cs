/*
 * Six-byte request holding a 32-bit device-category mask and a 16-bit RFU word.
 * SetDeviceCategories and GetDeviceCategories convert between a category list and that mask
 * through DeviceCategory. Both views therefore work on the same four buffer bytes.
 */
using System;
using System.Collections.Generic;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
	[Serializable()]
	public class RequestAliveMessageCommand : Rs485Command
	{
		/// <summary>
		/// The mask takes 4 bytes, so RFU starts at +4 and ends at +6, matching PayloadSize.
		/// </summary>
		private enum Index {
			DeviceCategories	= 0 + DataIndex,
			RFU 				= DeviceCategories + 4,
		}
		protected override int	PayloadSize => 6;
		public UInt32	DeviceCategoryBitMask { 
			get {
				// Four bytes in machine byte order.
				return BitConverter.ToUInt32 (this._data, (int) Index.DeviceCategories);
			}
			set {
				Array.Copy (BitConverter.GetBytes (value), 0, this._data, (int) Index.DeviceCategories, 4);
			}
		}
		public UInt16	RFU { 
			get {
				return BitConverter.ToUInt16 (this._data, (int) Index.RFU);
			}
			set {
				Array.Copy (BitConverter.GetBytes (value), 0, this._data, (int) Index.RFU, 2);
			}
		}

		/// <summary>
		/// Replaces the whole mask; any category absent from the list ends up cleared.
		/// </summary>
		public void SetDeviceCategories(List<DeviceCategory.DeviceCategories> deviceCategories)
		{
			DeviceCategoryBitMask = DeviceCategory.GetBitMask (deviceCategories);
		}

		public List<DeviceCategory.DeviceCategories> GetDeviceCategories()
		{
			return DeviceCategory.GetList (DeviceCategoryBitMask);
		}

		// constructor for serialization
		public RequestAliveMessageCommand(byte[] cmdData = null) : base(cmdData)
		{
			this.Cmd			= (byte) CommandId.REQUEST_ALIVE_MSG_COMMAND;
		}

		public RequestAliveMessageCommand(byte addr, UInt32 deviceCategoryBitMask, UInt16 rfu) : base(addr, CommandId.REQUEST_ALIVE_MSG_COMMAND)
		{
			this.DeviceCategoryBitMask = deviceCategoryBitMask;
			this.RFU = rfu;
		}
	}
}
