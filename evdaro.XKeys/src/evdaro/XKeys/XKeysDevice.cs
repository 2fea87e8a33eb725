using System;
using System.Linq;
using System.Threading;

namespace evdaro.XKeys
{
	/// <summary>
	/// Wraps one keypad from either the 32-bit or the 64-bit HID library; exactly one of the two
	/// device fields is set, and every write goes to whichever is not null.
	/// </summary>
	public class XKeysDevice : PIEHid32Net.PIEErrorHandler, PIEHid32Net.PIEDataHandler, PIEHid64Net.PIEErrorHandler, PIEHid64Net.PIEDataHandler
	{
		/// <summary>
		/// The manager that raises the key events.
		/// </summary>
		private readonly XKeysManager manager;

		/// <summary>
		/// PIE X-Keys device.
		/// </summary>
		private readonly PIEHid32Net.PIEDevice piedevice32;
		private readonly PIEHid64Net.PIEDevice piedevice64;

		/// <summary>
		/// Device settings.
		/// </summary>
		internal readonly XKeysDeviceSettings Settings;

		/// <summary>
		/// Write buffer aray.
		/// </summary>
		internal byte[] WriteBuffer;

		/// <summary>
		/// Key array.
		/// </summary>
		private KeyState[] keys;

		public XKeysDevice(XKeysManager manager, PIEHid32Net.PIEDevice device, XKeysDeviceSettings settings)
		{
			this.manager = manager;
			this.Settings = settings;
			this.piedevice32 = device;

			// Setup the device for communication.
			device.SetErrorCallback(this);
			device.SetDataCallback(this);
			device.callNever = false;
			this.WriteBuffer = new Byte[device.WriteLength];

			this.SetKeys();
		}

		public XKeysDevice(XKeysManager manager, PIEHid64Net.PIEDevice device, XKeysDeviceSettings settings)
		{
			this.manager = manager;
			this.Settings = settings;
			this.piedevice64 = device;

			// Setup the device for communication.
			device.SetErrorCallback(this);
			device.SetDataCallback(this);
			device.callNever = false;
			this.WriteBuffer = new Byte[device.WriteLength];

			this.SetKeys();
		}

		private void SetKeys()
		{
			// Keys are numbered column by column, so sequence 1 to Rows is column 1. With 4
			// columns and 6 rows that gives 24 entries.
			this.keys = new KeyState[this.Settings.Columns * this.Settings.Rows];
			int sequence = 1;
			for (int column = 0; column < this.Settings.Columns; column++)
			{
				for (int row = 0; row < this.Settings.Rows; row++)
				{
					this.keys[sequence - 1] = new KeyState(sequence, row + 1, column + 1);
					sequence++;
				}
			}

			// Both LEDs of every key start out off.
			foreach (KeyState key in this.keys)
			{
				this.SetBacklight(key, BacklightModes.Blue, false);
				this.SetBacklight(key, BacklightModes.Red, false);
			}

			// The repeat thread is a background thread, so it never keeps the process alive.
			var thread = new Thread(this.KeepKeyDown) { IsBackground = true };
			thread.Start();
		}

		/// <summary>
		/// Sets the backlight for the specified key.
		/// </summary>
		internal void SetBacklight(KeyState key, BacklightModes mode, bool down)
		{
			// The input callback and the repeat thread both write, each holding the buffer until its
			// command is sent.
			lock (this.WriteBuffer)
			{
				// The buffer is shared between calls, so it is cleared first to keep bytes from the
				// previous command out of this one.
				for (int index = 0; index < this.WriteBuffer.Length; index++)
				{
					this.WriteBuffer[index] = 0;
				}

				// The red LED index is offset from the blue one by a bank size that depends on the
				// layout: 0x20 for a 24-key pad, 0x50 otherwise. With the 4x6 defaults, key index 9
				// lights red at 9 + 0x20 = 41.
				int red = this.Settings.Columns * this.Settings.Rows == 24 ? 0x20 : 0x50;
				this.WriteBuffer[1] = 0xb5;
				// Byte 2 carries the LED index, plus the red offset when red is chosen.
				this.WriteBuffer[2] = (byte)(key.Index + (mode == BacklightModes.Red ? red : 0x00));
				this.WriteBuffer[3] = (byte)(down ? 0x01 : 0x00);

				if (this.piedevice32 != null) this.piedevice32.WriteData(this.WriteBuffer);
				if (this.piedevice64 != null) this.piedevice64.WriteData(this.WriteBuffer);
			}
		}

		/// <summary>
		/// Repeats the key down notification while keys are held down.
		/// </summary>
		private void KeepKeyDown()
		{
			while (true)
			{
				try
				{
					DateTime now = DateTime.Now;
					// The list is copied first because the input callback can change IsDown while
					// this loop runs. A key repeats only once KeyPressTimeout seconds have passed
					// since PressedAt.
					foreach (var key in this.keys.Where(x => x.IsDown && now.Subtract(x.PressedAt).TotalSeconds >= Settings.KeyPressTimeout).ToList())
					{
						// PressedAt is moved forward so that the next repeat comes one full
						// timeout later.
						key.PressedAt = now;
						SendKeyDown(key);
					}
					Thread.Sleep(10);
				}
				catch (ThreadAbortException) { break; }
			}
		}

		#region IPIEHidHandler Implementation

		public void HandlePIEHidError(PIEHid32Net.PIEDevice sourceDevices, Int32 error)
		{
		}

		public void HandlePIEHidError(PIEHid64Net.PIEDevice sourceDevices, Int64 error)
		{
		}

		public void HandlePIEHidData(byte[] data, PIEHid32Net.PIEDevice sourceDevice, int error)
		{
			this.HandlePIEHidData( data, error );
		}

		public void HandlePIEHidData(byte[] data, PIEHid64Net.PIEDevice sourceDevice, int error)
		{
			this.HandlePIEHidData( data, error );
		}

		private void HandlePIEHidData(byte[] data, int error)
		{
			// id b1 (switch state) keypad matrix 
			if (data[2] != 0x00 && data[2] != 0x01) return;

			// Key state starts at data[3], one byte per column with one bit per row. Row 2 of
			// column 3 is bit 1 of data[5]. The report must be at least Columns + 2 bytes long.
			int firstColumnByte = 3;
			for (int c = 1; c <= this.Settings.Columns; c++)
			{
				for (int r = 1; r <= this.Settings.Rows; r++)
				{
					var isDown = IsBitSet(data[c + firstColumnByte - 1], (r - 1));
					var key = this.keys.FirstOrDefault(x => x.Row == r && x.Column == c);
					// Events fire only on a change, so an unchanged report raises nothing.
					if (key != null && key.IsDown != isDown)
					{
						key.IsDown = isDown;
						if (isDown)
						{
							SendKeyDown(key);
						}
						else
						{
							SendKeyUp(key);
						}
					}
				}
			}
		}

		/// <summary>
		/// Generates a key press with clear LED back light.
		/// </summary>
		private void SendKeyDown(KeyState key)
		{
			// A handled press lights the key blue, an unhandled one red.
			if (this.manager.RaiseKeyDown(this, key))
				this.SetBacklight(key, BacklightModes.Blue, true);
			else
				this.SetBacklight(key, BacklightModes.Red, true);
		}

		/// <summary>
		/// Generates a key release with reset LED back light.
		/// </summary>
		private void SendKeyUp(KeyState key)
		{
			this.manager.RaiseKeyUp(this, key);
			// On release both LEDs are switched off, whichever one was lit.
			this.SetBacklight(key, BacklightModes.Blue, false);

			this.SetBacklight(key, BacklightModes.Red, false);
		}

		/// <summary>
		/// Determines whether the bit at the specified index is set.
		/// </summary>
		internal static bool IsBitSet(byte buffer, int index)
		{
			return (buffer & (1 << index)) != 0;
		}

		#endregion
	}
}
