/*
 * Alive-message record that turns its version bytes and device-type id into display strings,
 * reading the base buffer again on every property access.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class DeviceInfo : AliveMessageItemType
    {
        #region Computed Properties

        public enum Index
        {
            MajorVersion = 1,
            MinorVersion = 2,
            DeviceType = 3
        }

        #endregion

        #region Constructors

        public DeviceInfo(byte[] data)
            : base(data)
        {
        }

        #endregion

        #region Public methods

        public string MajorVersion
        {
            get { return string.Format("{0}", _data[(int)Index.MajorVersion]); }
        }

        public string MinorVersion
        {
            // Formatted as two lowercase hex digits, so byte 0x0A reads "0a", whereas MajorVersion
            // prints the same byte as decimal "10".
            get { return string.Format("{0:x2}", _data[(int)Index.MinorVersion]); }
        }

        public string DeviceType
        {
            // Reads a 16-bit id at bytes 3–4; ids not listed in DeviceType come back as
            // "<unknown>".
            get { return Network.DeviceType.ToString((Network.DeviceType.DeviceTypeId)BitConverter.ToUInt16(_data, (int)Index.DeviceType)); }
        }
        #endregion
    }
}
