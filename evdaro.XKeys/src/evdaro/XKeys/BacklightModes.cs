namespace evdaro.XKeys
{
	/// <summary>
	/// The two LEDs behind each key.
	/// </summary>
	internal enum BacklightModes
	{
		Blue,
		Red
	}
}
