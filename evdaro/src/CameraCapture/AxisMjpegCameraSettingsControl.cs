using System.Collections.Generic;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// The settings view of an Axis camera; IpPresets holds the addresses the program found.
    /// </summary>
    public class AxisMjpegCameraSettingsControl : UserControl
    {
        public static List<string> IpPresets { get; set; }
    }
}
