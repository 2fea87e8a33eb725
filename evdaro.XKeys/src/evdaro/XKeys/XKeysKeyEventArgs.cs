using System;

namespace evdaro.XKeys
{
	/// <summary>
	/// Represents key state change event arguments.
	/// </summary>
	public class XKeysKeyEventArgs : EventArgs
	{
		private Int32 _deviceNumber;
		private Boolean _isDown;
		/// <summary>
		/// The manager never sets this property, so it stays false.
		/// </summary>
		private Boolean _isInitialDown;
		private Int32 _column;
		private Int32 _row;
		private Boolean _isHandled;

		/// <summary>
		/// Gets or sets the device nr.
		/// </summary>
		public Int32 DeviceNumber { get { return _deviceNumber; } set { _deviceNumber = value; } }

		/// <summary>
		/// Gets or sets the value indicating whether key pressed or not.
		/// </summary>
		public Boolean IsDown { get { return _isDown; } set { _isDown = value; } }

		/// <summary>
		/// Gets or sets the value indicating whether key is initially down (pressed) or not.
		/// </summary>
		public Boolean IsInitialDown { get { return _isInitialDown; } set { _isInitialDown = value; } }

		/// <summary>
		/// Gets or sets column index.
		/// </summary>
		public Int32 Column { get { return _column; } set { _column = value; } }

		/// <summary>
		/// Gets or sets the row index.
		/// </summary>
		public Int32 Row { get { return _row; } set { _row = value; } }

		/// <summary>
		/// Handlers set this on key-down to choose the key colour: blue if handled, red if not. It
		/// is ignored on key-up.
		/// </summary>
		public Boolean IsHandled { get { return _isHandled; } set { _isHandled = value; } }
	}
}
