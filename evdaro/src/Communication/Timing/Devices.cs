namespace evdaro.Communication.Timing
{
    /// <summary>
    /// The timing devices a timing port can speak to. Only the OptiC3 camera is named; the other
    /// numbers are the ones the timing settings window offers.
    /// </summary>
    public enum Devices
    {
        Device0 = 0, Device1 = 1, Device2 = 2, Device3 = 3, Device4 = 4, Device5 = 5,
        Device7 = 7, Device8 = 8, Device9 = 9, Device10 = 10, Device11 = 11, Device13 = 13,
        Device16 = 16, Device18 = 18, Device19 = 19, Device20 = 20, Device21 = 21, Device22 = 22,
        Device23 = 23, Device25 = 25, Device27 = 27, Device28 = 28, Device29 = 29,
        OptiC3 = 30
    }
}
