// Stand-in for the USB licence dongle driver (evdaro.Dongle). No dongle can be had here: it never
// finds a valid licence and never reports a change.
using System;

namespace evdaro.Dongle
{
    public class DongleManager
    {
        public DongleManager(int dongleType, int memorySize, bool demo)
        {
        }

        public bool IsValidLicenseAttached => false;

        public event Action<bool> DongleStateChanged;
    }
}
