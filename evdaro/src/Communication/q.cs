namespace evdaro.Communication
{
    /// <summary>
    /// Compile stand-in for the hidden text table: it gives the number itself, no text.
    /// </summary>
    internal static class q
    {
        internal static string wp(int id)
        {
            return id.ToString();
        }
    }
}
