/*
 * Fills the communication settings form and shows only the input group for the chosen transport.
 * The control reads its CommunicationSettings from DataContext. On its first Loaded event with
 * such settings, it fills each combo box with either localized enum names or the serial port's
 * valid values. On every layer selection change, it makes the grid for the current Layer visible
 * and collapses the rest.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Communication.Serial;
using evdaro.Communication.Tcp;
#endregion

namespace evdaro.Communication.Wpf
{
    public partial class CommunicationSettingsControl : UserControl
    {
        public CommunicationSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever DataContext is unset or holds an object of another type.
        /// </summary>
        private CommunicationSettings Settings
        {
            get { return this.DataContext as CommunicationSettings; }
        }

        private void User_Control_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Set only after the combo boxes are filled, so a later Loaded event (a WPF control can be
        /// loaded again after being unloaded) does not add every item a second time.
        /// </summary>
        bool userControlIsLoaded;

        private void User_Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (userControlIsLoaded)
                return;

            CommunicationSettings settings = this.Settings;

            this.DataContext = settings;

            // Returning before the flag is set means a load without settings is retried on the
            // next Loaded event.
            if (settings == null)
                return;

            // The enum-based lists hold localized names in Enum.GetNames order, while the serial
            // port, baud rate and data bits lists hold the raw values from SerialPort.
            foreach (string s in Enum.GetNames(typeof(CommunicationSettings.enumLayer)))
                LayerComboBox.Items.Add(Localization.GetText(s));
            foreach (string s in SerialPort.AvailablePorts)
                SerialPortComboBox.Items.Add(s);
            foreach (int i in SerialPort.ValidBaudrates)
                SerialBaudrateComboBox.Items.Add(i);
            foreach (string s in Enum.GetNames(typeof(System.IO.Ports.Handshake)))
                SerialHandshakeComboBox.Items.Add(Localization.GetText(s));
            foreach (int i in SerialPort.ValidDatabits)
                SerialDataBitsComboBox.Items.Add(i);
            foreach (string s in Enum.GetNames(typeof(System.IO.Ports.Parity)))
                SerialParityComboBox.Items.Add(Localization.GetText(s));
            foreach (string s in Enum.GetNames(typeof(System.IO.Ports.StopBits)))
                SerialStopBitsComboBox.Items.Add(Localization.GetText(s));

            userControlIsLoaded = true;
        }

        private void User_Control_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void LayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CommunicationSettings settings = this.Settings;

            Action a = () =>
            {
                // Exactly one of the five grids is visible when Layer matches one of them; for any
                // other layer, such as BroadcastServer, all five are collapsed.
                this.SerialGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.Serial ? Visibility.Visible : Visibility.Collapsed;
                this.TcpClientGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.TcpClient ? Visibility.Visible : Visibility.Collapsed;
                this.TcpServerGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.TcpServer ? Visibility.Visible : Visibility.Collapsed;
                this.UdpReceiverGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.UdpReceiver ? Visibility.Visible : Visibility.Collapsed;
                this.UdpSenderGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.UdpSender ? Visibility.Visible : Visibility.Collapsed;
            };

            a.Invoke();
        }
    }
}
