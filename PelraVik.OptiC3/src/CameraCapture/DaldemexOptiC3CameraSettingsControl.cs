using System.Collections.Generic;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// The settings view of an OptiC3 camera; IpPresets holds the cameras the program found.
    /// </summary>
    public class DaldemexOptiC3CameraSettingsControl : UserControl
    {
        public static List<PelraVik.OptiC3.CameraDiscoveredEventArgs> IpPresets { get; set; }
    }
}
