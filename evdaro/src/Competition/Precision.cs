namespace evdaro.Competition
{
    /// <summary>
    /// How many fraction digits a time shows: Tenth 1; Hundredth, Centiseconds and Fractions100 2;
    /// TenThousandth and GiveBack 4.
    /// </summary>
    public enum Precision
    {
        Tenth,
        Hundredth,
        Centiseconds,
        TenThousandth,
        GiveBack,
        Fractions100
    }
}
