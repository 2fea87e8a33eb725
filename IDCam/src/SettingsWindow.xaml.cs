/*
 * Code-behind for a settings dialog whose bindings point at cameraManager.Settings. The
 * constructor seeds IP presets from discovered addresses, fills the arrival-direction list with
 * translated enum names, and links each OptiC3 camera's settings back to its camera. Adding or
 * removing a camera replaces Settings.Cameras with a new array and rebinds the list box. It also
 * sets hasChanged, which makes closing the window show a restart notice. Closing calls
 * UpdateCurrentVersion on the application version.
 */
using evdaro.CameraCapture;
using evdaro.UserInterface;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IDCam
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {

        CameraManager cameraManager;

        /// <summary>
        /// Set by AddCamera and by the delete handler, and read only when the window closes.
        /// </summary>
        bool hasChanged;

        public SettingsWindow(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            // With the null-conditional operator, a missing ApplicationVersion sets both preset
            // lists to null instead of throwing.
            AxisMjpegCameraSettingsControl.IpPresets = cameraManager.ApplicationVersion?.DiscoveredAxisIps;
            DaldemexOptiC3CameraSettingsControl.IpPresets = cameraManager.ApplicationVersion?.DiscoveredOptiC3s;

            // Setting this before InitializeComponent lets the XAML bindings resolve against
            // Settings as soon as they are built.
            this.DataContext = cameraManager.Settings;

            InitializeComponent();
            // Must follow InitializeComponent, because named XAML elements such as
            // DaldemexOutputControl are assigned there.
            DaldemexOutputControl.DataContext = cameraManager.Settings.TimingOutputPort;

            foreach (var item in Enum.GetNames(typeof(Settings.ArrivalDirections)))
            {
                // Adds the names in enum declaration order, translated for display.
                ArrivalDirectionsComboBox.Items.Add(Translations.Translate(item));
            }

            foreach (var c in cameraManager.Cameras)
            {
                // Gives each OptiC3 camera's settings object a reference back to its live camera
                // instance.
                if (c is DaldemexOptiC3Camera)
                {
                    (c as DaldemexOptiC3Camera).Settings.InstanceTag = (c as DaldemexOptiC3Camera);
                }
            }
        }

        public SettingsWindow()
        {
            // Builds the XAML content only, so cameraManager stays null.
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            RefreshForm();
        }

        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, which runs
            // WindowClosing.
            this.DialogResult = true;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Update Trial Status if Cameras have been added
            if (hasChanged)
            {
                MessageBox.Show(Translations.Translate("Please restart IDCam Recorder when enabling more cameras!"),
                    Translations.Translate("Settings Changed"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Runs however the window is closed, whether by OK, the close box or the more-settings
            // link.
            cameraManager.ApplicationVersion.UpdateCurrentVersion();
        }

        private void CameraAddButtonClicked(object sender, RoutedEventArgs e)
        {
            // Opens the add-camera menu anchored to the add button.
            AddCameraContextMenu.PlacementTarget = (UIElement)CameraAddButton;
            AddCameraContextMenu.IsOpen = true;
        }

        private void CameraDeleteButtomClicked(object sender, RoutedEventArgs e)
        {
            if (CamerasListBox.SelectedItem != null)
            {
                // Settings.Cameras is an array, so removal goes through a list copy and produces a
                // new array.
                var settings = cameraManager.Settings.Cameras.ToList();

                settings.Remove(CamerasListBox.SelectedItem as CameraCaptureSettings);

                cameraManager.Settings.Cameras = settings.ToArray();

                // The list box is rebound because it still points at the old array instance.
                CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;
            }

            RefreshForm();

            hasChanged = true;
        }


        private void CameraCaptureSettingsChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshForm();
        }
        
        /// <summary>
        /// Enables and dims the delete control by selection, and hides it while the camera list is
        /// empty.
        /// </summary>
        private void RefreshForm()
        {
            CameraDeleteButton.IsEnabled = CamerasListBox.SelectedItem != null;

            DirectShowCameraRemoveImage.Opacity = CamerasListBox.SelectedItem != null ? 1f : 0.5f;

            CameraDeleteButton.Visibility = (CamerasListBox.Items.Count == 0) ? Visibility.Collapsed : Visibility.Visible;

        }

        private void AddAxisMjpegCameraMenuItemClicked(object sender, RoutedEventArgs e)
        {
            AddCamera(new AxisMjpegCameraCaptureSettings());
        }
        
        private void AddMjpegCameraMenuItemClicked(object sender, RoutedEventArgs e)
        {
            AddCamera(new MjpegCameraCaptureSettings());
        }

        private void AddDirctShowCameraMenuItemClicked(object sender, RoutedEventArgs e)
        {

            // This trial warning does not stop the add; only the count check below returns early.
            if(!cameraManager.ApplicationVersion.AllCamerasAvailable)
            {
                MessageBox.Show(Translations.Translate("The Trail Version does not allow more than one camera at a time!"),
                    Translations.Translate("Settings Changed"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Example: with MaximumCamerasCount 4 and four cameras configured, the message shows
            // and nothing is added.
            if (cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaximumCamerasCount)
            {
                MessageBox.Show(Translations.Translate("All 4 Camera slots are already taken up!"),
                    Translations.Translate("Settings Changed"), MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            AddCamera(new DirectShowCameraCaptureSettings());
        }

        private void AddStaticJpegCameraMenuItemClicked(object sender,RoutedEventArgs e)
        {
            if (!cameraManager.ApplicationVersion.AllCamerasAvailable)
            {
                MessageBox.Show(Translations.Translate("The Trail Version does not allow more than one camera at a time!"),
                    Translations.Translate("Settings Changed"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaximumCamerasCount)
            {
                MessageBox.Show(Translations.Translate("All 4 Camera slots are already taken up!"),
                    Translations.Translate("Settings Changed"), MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            AddCamera(new StaticJpegCameraCaptureSettings());
        }

        private void AddAxisH264CameraMenuItemClicked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Has no count check of its own. The Axis, MJPEG and OptiC3 menu items call it directly,
        /// while the DirectShow and static JPEG items check the maximum first.
        /// </summary>
        void AddCamera(CameraCaptureSettings settings)
        {
            var settings2 = cameraManager.Settings.Cameras.ToList();

            settings2.Add(settings);

            cameraManager.Settings.Cameras = settings2.ToArray();

            CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;

            RefreshForm();

            hasChanged = true;
        }
        
        private void MoreSettingsLinkLabelClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EditSettings editSettings = new EditSettings(cameraManager.Settings);
            editSettings.ShowDialog();
            // After the nested settings dialog closes, this window closes as well.
            this.Close();
        }

        private void AddDaldemexOptiC3MenuItemClicked(object sender, RoutedEventArgs e)
        {
            AddCamera(new DaldemexOptiC3CameraSettings());
        }
    }
}
