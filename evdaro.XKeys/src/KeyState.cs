using System;

internal class KeyState
{
	/// <summary>
	/// Each column takes a block of 8 LED indices, so a column holds at most 8 rows.
	/// </summary>
	private const Int32 LedsPerColumn = 8;

	private Int32 _column;
	private Int32 _row;
	private Int32 _ledIndex;

	private Int32 _sequence;

	/// <summary>
	/// Column of the key.
	/// </summary>
	public Int32 Column { get { return _column; } set { _column = value; } }

	/// <summary>
	/// Row of the key.
	/// </summary>
	public Int32 Row { get { return _row; } set { _row = value; } }

	/// <summary>
	/// Led index of the key.
	/// </summary>
	public Int32 Index { get { return _ledIndex; } set { _ledIndex = value; } }

	/// <summary>
	/// Sequence number of the key.
	/// </summary>
	public Int32 Sequence { get { return _sequence; } set { _sequence = value; } }

	/// <summary>
	/// Time of the last key-down sent, either the first one or a repeat. Setting IsDown to true
	/// resets it.
	/// </summary>
	public DateTime PressedAt { get; set; } = DateTime.MinValue;
	public Nullable<DateTime> PressedTime { get; private set; }
	public Nullable<DateTime> ReleasedTime { get; private set; }

	public DateTime LastUpdated { get { return _lastUpdated; } set { _lastUpdated = value; } }

	private DateTime _lastUpdated = DateTime.MinValue;

	/// <summary>
	/// Determines whether or not the key is down.
	/// </summary>
	internal Boolean IsDown { get { return this.PressedTime.HasValue; } set {
			if (value)
			{
				// The first repeat waits a full timeout from now.
				this.PressedAt = DateTime.Now;
				this.PressedTime = DateTime.Now;
				this.ReleasedTime = null;
			}
			else
			{
				this.ReleasedTime = DateTime.Now;
				this.PressedTime = null;
			}
		} }

	/// <summary>
	/// Initializes a new instance of the <see cref="KeyState"/> class.
	/// </summary>
	internal KeyState(Int32 sequence, Int32 row, Int32 column)
	{
		this.Sequence = sequence;
		this.Row = row;
		this.Column = column;
		// Zero-based LED index: row 2 of column 3 gives 2*8 + 1 = 17.
		this.Index = (column - 1)*LedsPerColumn + (row - 1);
	}
}
