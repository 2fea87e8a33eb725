using System.Windows.Controls;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// The settings view of a USB timer. USB timers need the vendor's driver, so it edits nothing.
    /// </summary>
    public partial class TimyUsbSettingsControl : UserControl
    {
        public TimyUsbSettingsControl()
        {
            InitializeComponent();
        }
    }
}
