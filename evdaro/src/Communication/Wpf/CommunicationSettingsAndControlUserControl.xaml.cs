/*
 * Code-behind of a WPF control that shows and drives the Communication port held in its
 * DataContext. Its buttons connect, disconnect and open the settings or port windows, and closing
 * the settings dialog always reconnects the port. While bound, the control colours its label by
 * connection state and raises InfoString so the bound text refreshes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Communication;
using System.Windows.Media;
using System.Windows.Input;

namespace evdaro.Communication.Wpf
{
    /// <summary>
    /// Interaction logic for CommunicationSettingsAndControlUserControl.xaml
    /// </summary>
    public partial class CommunicationSettingsAndControlUserControl : UserControl
    {
        public CommunicationSettingsAndControlUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read from DataContext on every access, so it is null whenever DataContext is not a
        /// Communication.
        /// </summary>
        public Communication Port
        {
            get
            {
                return (DataContext as Communication);
            }
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            Port.Connect();
        }

        private void buttonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            Port.Disconnect();
        }

        /// <summary>
        /// Disconnect and Connect run after the modal dialog closes, whatever the user did there,
        /// so edited settings take effect on a new connection.
        /// </summary>
        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            CommunicationSettingsWindow csw = new CommunicationSettingsWindow(Port,"Communication Settings");
            csw.ShowDialog();
            Port.Disconnect();
            Port.Connect();
        }

        /// <summary>
        /// Clicking the label acts like the settings button; that handler ignores its arguments, so
        /// null is passed.
        /// </summary>
        private void label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            buttonSettings_Click(null, null);
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any state other than the three handled here throws. InfoString is raised afterwards
        /// because it has no setter and would not refresh otherwise.
        /// </summary>
        private void Port_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs args)
        {
            switch (args.ConnectionState)
            {
                case enumConnectionState.Connected:
                    ConnectionInfoLabel.Background = new SolidColorBrush(Colors.LightGreen);
                    break;
                case enumConnectionState.Connecting:
                    ConnectionInfoLabel.Background = new SolidColorBrush(Colors.Orange);
                    break;
                case enumConnectionState.Disconnected:
                    ConnectionInfoLabel.Background = new SolidColorBrush(Colors.Salmon);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("enumConnectionState", args.ConnectionState, null);
            }
            Port.Settings.OnPropertyChanged("InfoString");
        }

        private void mMultiReceiver_Click(object sender, RoutedEventArgs e)
        {
            CommunicationWindow csw = new CommunicationWindow(Port,"Port settings");
            csw.ShowDialog();
        }

        /// <summary>
        /// Removing the handler from the old port stops it recolouring this control after a rebind.
        /// Port already returns the new DataContext here.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Communication oldPort = e.OldValue as Communication;
            if (oldPort != null)
            {
                oldPort.PortConnectionStateChanged -= new EventHandler<PortConnectionStateChangedEventArgs>(Port_PortConnectionStateChanged);
            }
            if (Port != null)
            {
                Port.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(Port_PortConnectionStateChanged);
            }
        }
    }
}
