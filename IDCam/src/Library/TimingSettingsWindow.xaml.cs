namespace IDCam.Library
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using evdaro.Communication.Timing;


    /// <summary>
    /// Interaction logic for TimingSettingsWindow.xaml
    /// </summary>
    public partial class TimingSettingsWindow : Window
    {
        /// <summary>
        /// The camera manager
        /// </summary>
        CameraManager cameraManager;

        /// <summary>
        /// Whether data will only be loaded after a restart
        /// </summary>
        private bool dataChanged;

        /// <summary>
        /// Parameterless constructor used by the designer; cameraManager stays null, so closing
        /// this instance would throw.
        /// </summary>
        public TimingSettingsWindow()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TimingSettingsWindow"/> class.
        /// </summary>
        /// <param name="cameraManager">The camera manager.</param>
        public TimingSettingsWindow(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            // Sets a process-wide list, so it also affects every other settings control that reads
            // GlobalSupportedDevices; the order here is the order offered.
            SupportedTimingDeviceFacade.GlobalSupportedDevices = new System.Collections.Generic.List<Devices>()
            {
                (Devices)3, (Devices)2, (Devices)4, (Devices)5, (Devices)1, (Devices)0,
                (Devices)13, (Devices)8, (Devices)9, (Devices)10, (Devices)7, (Devices)11,
                (Devices)16, (Devices)20, (Devices)21, (Devices)22, (Devices)19, (Devices)18,
                (Devices)23, (Devices)25, (Devices)27, (Devices)28, (Devices)29
            };

            // DataContext is set before InitializeComponent so bindings resolve against the timing
            // settings from the start.
            this.DataContext = cameraManager.Timing.Settings;
            this.InitializeComponent();
            // Only the Professional_Dongle version shows the full timing settings control instead
            // of the simple one; both occupy the same grid row.
            if (cameraManager.ApplicationVersion.CurrentApplicationVersion == IDCam.Library.ApplicationVersionManager.ApplicationVersions.Professional_Dongle)
            {
                multipleSimpleTimingControls.Visibility = Visibility.Collapsed;
                multipleTimingControls.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Behandelt das Loaded-Ereignis des Window-Steuerelements.
        /// </summary>
        /// <param name="sender">Die Quelle des Ereignisses.</param>
        /// <param name="e">Ereignisdaten.</param>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Buttons the OK_ clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonOK_Clicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


        /// <summary>
        /// Behandelt das Closing-Ereignis des Window-Steuerelements.
        /// </summary>
        /// <param name="sender">Die Quelle des Ereignisses.</param>
        /// <param name="e">Ereignisdaten.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saving happens on every close, including closes without OK, so edits are kept even
            // when the dialog is cancelled.
            this.cameraManager.Save();
            if (!cameraManager.ApplicationVersion.AllTimingDevicesAvailable)
            {
                // Only warns; the selection has already been saved and the window still closes.
                if (!cameraManager.Timing.TimingPort.AllArePelraVikDevice)
                    MessageBox.Show(Localization.Strings.TimingWindowInvalidSelection, Localization.Strings.TimingWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // dataChanged is never set within this class, so this note only appears if set
            // elsewhere.
            if (dataChanged)
                MessageBox.Show(Localization.Strings.DataWillBeLoadedAfterRestart, Localization.Strings.Note, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Buttons the settings_ clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonSettings_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Opens the generic settings dialog for the timing settings with an empty title
            // argument.
            evdaro.Settings.BaseSettings.ShowDialog(this.cameraManager.Settings.Timing, "");
        }
    }
}
