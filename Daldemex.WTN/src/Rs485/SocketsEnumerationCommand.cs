/*
 * Wraps the sockets-enumeration command, a five-byte payload: an OnOff flag at offset 0 followed
 * by a 32-bit device-category mask at offsets 1 to 4. The category list methods convert through
 * DeviceCategory.GetBitMask and GetList, so they and DeviceCategoryBitMask share the same four
 * bytes.
 */
using System;
using System.Collections.Generic;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class SocketsEnumerationCommand : Rs485Command
    {
        private enum Index
        {
            On = 0,
            DeviceCategories = 1,
        }

        protected override int PayloadSize
        {
            get { return 5; }
        }

        public OnOff On
        {
            get
            {
                return (OnOff)_data[DataIndex + (int)Index.On];
            }
            set
            {
                _data[DataIndex + (int)Index.On] = (byte)value;
            }
        }

        public UInt32 DeviceCategoryBitMask
        {
            get
            {
                return BitConverter.ToUInt32(_data, DataIndex + (int)Index.DeviceCategories);
            }
            set
            {
                // Four bytes from offset 1, after the flag byte, in host byte order.
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DeviceCategories, 4);
            }
        }

        /// <summary>
        /// Set device categories to take over
        /// </summary>
        /// <param name="deviceCategories"></param>
        public void SetDeviceCategories(List<DeviceCategory.DeviceCategories> deviceCategories)
        {
            // The returned mask replaces the stored one entirely, so earlier categories are not
            // merged in.
            DeviceCategoryBitMask = DeviceCategory.GetBitMask(deviceCategories);
        }

        /// <summary>
        /// Construct list of device categories to take over
        /// </summary>
        public List<DeviceCategory.DeviceCategories> GetDeviceCategories()
        {
            return DeviceCategory.GetList(DeviceCategoryBitMask);
        }

        public SocketsEnumerationCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.SOCKETS_ENUMERATION;
        }

        public SocketsEnumerationCommand(byte addr, OnOff on)
            : base(addr, CommandId.SOCKETS_ENUMERATION)
        {
            // Only the flag is written here; the category mask has to be set afterwards through
            // SetDeviceCategories or DeviceCategoryBitMask.
            On = on;
        }

        public override string ToString()
        {
            // The category mask is not part of the text.
            return base.ToString() + string.Format(", On: {0}", On);
        }
    }
}
