/*
 * Enumerates PIE HID devices through the 32- or 64-bit library, wraps each qualifying device that
 * has a settings entry in an XKeysDevice, and turns that device's key changes into KeyStateChanged
 * events. Start must run before any device exists. Devices call back RaiseKeyDown and RaiseKeyUp,
 * and the IsHandled flag a subscriber sets on a down event is returned to the device, which picks
 * the blue or red backlight from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro;
using PIEHid32Net;
using PIEHid64Net;

namespace evdaro.XKeys
{
	/// <summary>
	/// Manages X-Keys devices.
	/// </summary>
	public class XKeysManager
	{
		private readonly XKeysManagerSettings settings;

		public List<XKeysDevice> Devices { get; set; } = new List<XKeysDevice>();

		public XKeysManager(XKeysManagerSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// Detects and configures X-Keys devices.
		/// </summary>
		public void Start()
		{
			if (evdaro.Assorted.Environment.IsX64) StartX64();
			else Start32();
		}

		private void StartX64()
		{
			PIEHid64Net.PIEDevice[] piesByUsagePage;

			piesByUsagePage = PIEHid64Net.PIEDevice.EnumeratePIE();

			// deviceIndex counts only devices passing the filter below, so DeviceNumber 1 is the
			// first qualifying device, not the first enumerated one; if entries 0 and 2 qualify,
			// entry 2 is DeviceNumber 2.
			int deviceIndex = 0;
			for (int index = 0; index < piesByUsagePage.Length; index++)
			{
				PIEHid64Net.PIEDevice piedevice = piesByUsagePage[index];
				if (piedevice.HidUsagePage == 12 && piedevice.WriteLength == 36)
				{
					var deviceSettings = this.settings.Devices.FirstOrDefault(x => x.DeviceNumber == (deviceIndex + 1));
					if (deviceSettings != null)
					{
						// The interface is set up before the wrapper is built, because the
						// XKeysDevice constructor registers callbacks and immediately writes
						// backlight-off commands for every key.
						piedevice.SetupInterface();
						piedevice.suppressDuplicateReports = true;
						var device = new XKeysDevice(this, piedevice, deviceSettings);
						this.Devices.Add(device);
					}
					// A qualifying device with no settings entry is skipped but still uses up a
					// number.
					deviceIndex++;
				}
			}
		}

		private void Start32()
		{
			PIEHid32Net.PIEDevice[] piesByUsagePage;

			piesByUsagePage = PIEHid32Net.PIEDevice.EnumeratePIE();

			int deviceIndex = 0;
			for (int index = 0; index < piesByUsagePage.Length; index++)
			{
				PIEHid32Net.PIEDevice piedevice = piesByUsagePage[index];
				if (piedevice.HidUsagePage == 12 && piedevice.WriteLength == 36)
				{
					// Numbering works as in StartX64.
					var deviceSettings = this.settings.Devices.FirstOrDefault(x => x.DeviceNumber == (deviceIndex + 1));
					if (deviceSettings != null)
					{
						piedevice.SetupInterface();
						piedevice.suppressDuplicateReports = true;
						var device = new XKeysDevice(this, piedevice, deviceSettings);
						this.Devices.Add(device);
					}
					deviceIndex++;
				}
			}
		}

		/// <summary>
		/// Occurs when key states changed.
		/// </summary>
		public event EventHandler<XKeysKeyEventArgs> KeyStateChanged;

		internal bool RaiseKeyDown(XKeysDevice sender, KeyState key)
		{
			XKeysKeyEventArgs e = new XKeysKeyEventArgs()
			{
				DeviceNumber = sender.Settings.DeviceNumber,
				Column = key.Column,
				Row = key.Row,
				IsDown = true,
			};

			// With no subscribers, IsHandled stays false, so the device shows the red backlight.
			KeyStateChanged?.Invoke(this, e);

			return e.IsHandled;
		}

		internal void RaiseKeyUp(XKeysDevice sender, KeyState key)
		{
			XKeysKeyEventArgs e = new XKeysKeyEventArgs()
			{
				DeviceNumber = sender.Settings.DeviceNumber,
				Column = key.Column,
				Row = key.Row,
				IsDown = false,
			};

			KeyStateChanged?.Invoke(this, e);
		}
	}
}
