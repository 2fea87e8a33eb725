/*
 * Per-device settings: DeviceNumber picks a qualifying device by 1-based order, Columns × Rows
 * sizes its key grid, and KeyPressTimeout is the repeat delay in seconds.
 */
using System;
using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.XKeys
{
	[Serializable]
	[TypeConverter(typeof(ExpandableConverter<XKeysDeviceSettings>))]
	public class XKeysDeviceSettings
	{
		public int DeviceNumber { get; set; } = 1;

		public int Columns { get; set; } = 4;

		public int Rows { get; set; } = 6;

		public float KeyPressTimeout { get; set; } = 0.1f;
	}
}
