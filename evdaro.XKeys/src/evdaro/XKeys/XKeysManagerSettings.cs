/*
 * Holds the per-device settings list, which is empty by default, so Start attaches no devices.
 */
using System;
using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.XKeys
{
	[Serializable]
	[TypeConverter(typeof(ExpandableConverter<XKeysManagerSettings>))]
	public class XKeysManagerSettings
	{
		public XKeysDeviceSettings[] Devices { get; set; } = new XKeysDeviceSettings[] { };
	}
}
