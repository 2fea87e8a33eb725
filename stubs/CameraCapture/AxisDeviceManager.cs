// Stand-in for the Axis camera discovery, whose protocol the code does not show: a search finds
// no devices and finishes at once.
using System;
using System.Collections.Generic;

namespace evdaro.CameraCapture
{
    public class DiscoveredDevice
    {
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public DiscoveredDevice Device { get; set; }
    }

    public class SearchFinishedEventArgs : EventArgs
    {
    }

    public class AxisDeviceManager
    {
        public static AxisDeviceManager Instance { get; } = new AxisDeviceManager();

        public evdaro.Logging.Logging Logging { get; set; }

        public IEnumerable<DiscoveredDevice> DiscoveredDevices { get; } = new List<DiscoveredDevice>();

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        public event EventHandler<SearchFinishedEventArgs> SearchFinished;

        public void BeginSearch()
        {
            SearchFinished?.Invoke(this, new SearchFinishedEventArgs());
        }
    }
}
