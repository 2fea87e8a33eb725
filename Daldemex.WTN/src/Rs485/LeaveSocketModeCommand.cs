/*
 * Wraps the leave-socket-mode command, whose six-byte payload carries a 32-bit device-category bit
 * mask at offset 0 and a 16-bit reserved field at offset 4, both accessed through BitConverter in
 * the base buffer. DeviceCategory.GetBitMask and GetList convert category lists into that mask and
 * back, so the list methods and the mask property view the same four bytes. The byte-array
 * constructor parses existing data and forces the command id, while the parameter constructor
 * writes both fields.
 */
using System;
using System.Collections.Generic;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class LeaveSocketModeCommand : Rs485Command
    {
        enum Index
        {
            DeviceCategories = 0,
            RFU = 4,
        }

        protected override int PayloadSize
        {
            get { return 6; }
        }

        public UInt32 DeviceCategoryBitMask
        {
            get
            {
                return BitConverter.ToUInt32(_data, DataIndex + (int)Index.DeviceCategories);
            }
            set
            {
                // Overwrites exactly four bytes at offset 0, leaving the RFU bytes at offsets 4
                // and 5 untouched.
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DeviceCategories, 4);
            }
        }

        public UInt16 RFU
        {
            get
            {
                return BitConverter.ToUInt16(_data, DataIndex + (int)Index.RFU);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.RFU, 2);
            }
        }

        /// <summary>
        /// Set device categories to take over
        /// </summary>
        /// <param name="deviceCategories"></param>
        public void SetDeviceCategories(List<DeviceCategory.DeviceCategories> deviceCategories)
        {
            // The mask returned for the list replaces the stored mask entirely, so nothing set
            // earlier is merged in.
            DeviceCategoryBitMask = DeviceCategory.GetBitMask(deviceCategories);
        }

        /// <summary>
        /// Construct list of device categories to take over
        /// </summary>
        public List<DeviceCategory.DeviceCategories> GetDeviceCategories()
        {
            return DeviceCategory.GetList(DeviceCategoryBitMask); 
        }

        /// <summary>
        /// Construct from byte array
        /// </summary>
        /// <param name="cmdData"></param>
        public LeaveSocketModeCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.LEAVESOCKETMODE_COMMAND;
        }

        /// <summary>
        /// Construct from parameters
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="deviceCategoryBitMask"></param>
        /// <param name="rfu"></param>
        public LeaveSocketModeCommand(byte addr, UInt32 deviceCategoryBitMask, byte rfu)
            : base(addr, CommandId.LEAVESOCKETMODE_COMMAND)
        {
            DeviceCategoryBitMask = deviceCategoryBitMask;
            // The byte argument widens to UInt16, so the upper byte of the RFU field is always
            // written as 0.
            RFU = rfu;
        }
    }
}
