namespace evdaro.Competition
{
    /// <summary>
    /// NoRounding cuts the digits a precision does not show.
    /// </summary>
    public enum RoundingMode
    {
        NoRounding
    }
}
