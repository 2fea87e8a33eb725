/*
 * Opens a settings window for one port: the window binds to the port itself, while the embedded
 * settings control binds to the port's Settings and edits them directly.
 */
#region Using Directives
using System.Windows;
using System.Windows.Controls;
using evdaro.Communication.Tcp;
using evdaro.Communication.Serial;
#endregion

namespace evdaro.Communication.Wpf
{
    public partial class CommunicationSettingsWindow : Window
    {
        public CommunicationSettingsWindow(Communication port, string title)
        {
            InitializeComponent();
            this.Title = title;
            this.port = port;

            this.DataContext = port;
            this.SettingsControl.DataContext = port.Settings;
        }

        Communication port;
    }
}
