// Stand-in for the additional licence dongles (evdaro.AdditionalTimingLibrary, with the licence
// types of evdaro.DaldemexDongle). No dongle can be had here: it grants no licence.
using System;

namespace evdaro.DaldemexDongle
{
    [Flags]
    public enum LicenseTypes
    {
        None = 0,
        TimingClassic2D = 1
    }
}

namespace evdaro.AdditionalTimingLibrary
{
    using evdaro.DaldemexDongle;

    public class DongleManager
    {
        public DongleManager(string fullPath, string fileName)
        {
        }

        public object AdditionalDongles { get; set; }

        public LicenseTypes GetAllLicensesForAttachedUsbDongles() => LicenseTypes.None;

        public LicenseTypes GetLicensesForCamera(string macAddress) => LicenseTypes.None;
    }
}
