using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Communication.Timing
{
    public static class SupportedTimingDeviceFacade
    {
        /// <summary>The devices the timing settings offer, in the order offered; all by default.</summary>
        public static List<Devices> GlobalSupportedDevices { get; set; } = Enum.GetValues(typeof(Devices)).Cast<Devices>().ToList();
    }
}
