namespace evdaro.Timing.Usb
{
    /// <summary>
    /// The USB timer namespace; nothing in it is used yet.
    /// </summary>
    public static class TimyUsb
    {
    }
}
