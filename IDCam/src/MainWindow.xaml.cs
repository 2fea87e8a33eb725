/*
 * Hosts the camera view. On load it reads Settings.xml from the program folder, publishes it as
 * Settings.Current, then builds and starts a CameraManager. It follows the manager's Competition,
 * so the selected frame marker's image is shown even after the competition is replaced. Keys go to
 * the manager, and the timing dialog is followed by a rebuilt, reconnected timing port. Closing
 * stops the manager and then saves its settings.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using evdaro.Assorted;
using evdaro.Logging;
using evdaro.Settings;
using IDCam.Library;

namespace IDCam
{
    /// <summary>
    /// The program's window: it loads the settings, starts the camera manager, shows the selected
    /// frame, passes the keys on, opens the settings dialogs, and stops and saves on closing.
    /// </summary>
    public partial class MainWindow : Window
    {
        private CameraManager cm;
        private Competition competition;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The path is built from the program's base directory, not from the working directory.
            Settings s = XMLSettings.LoadFromFile<Settings>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml"));
            Settings.Current = s;
            // An empty location defaults to a Competitions folder beside the settings file.
            if (string.IsNullOrEmpty(s.CompetitionLocation))
                s.CompetitionLocation = Path.Combine(Path.GetDirectoryName(s.SettingsFilename), "Competitions");

            cm = new CameraManager(Threading.GetUIObject(null), s, this, Logging.DefaultLogging);
            // Runs before the handler is attached and before Start, so the current selection
            // appears at once.
            ShowCompetition();
            cm.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "Competition")
                    ShowCompetition();
            };
            cm.Start();
        }

        /// <summary>Follows the manager's competition and shows its current selection.</summary>
        private void ShowCompetition()
        {
            // Detaching from the previous competition keeps a replaced one from still changing the
            // image.
            if (competition != null)
                competition.PropertyChanged -= CompetitionPropertyChanged;
            competition = cm.Competition;
            competition.PropertyChanged += CompetitionPropertyChanged;
            // A made-up change event loads and shows whatever selection the new competition
            // already has.
            CompetitionPropertyChanged(competition, new PropertyChangedEventArgs("SelectedFrameMarker"));
        }

        private void CompetitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedFrameMarker")
                return;
            var frame = cm.Competition.SelectedFrameMarker;
            frame?.LoadImage();
            FrameImage.Source = frame?.Image;
        }

        private void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is true only when the manager took the key, so other keys still reach WPF.
            e.Handled = cm.ProcessKeyboard(cm.GetKeyboardMeaning(e));
        }

        private void SettingsClicked(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(cm) { Owner = this }.ShowDialog();
        }

        private void TimingClicked(object sender, RoutedEventArgs e)
        {
            new TimingSettingsWindow(cm) { Owner = this }.ShowDialog();
            // Runs whatever the dialog's result, so the port is rebuilt from the current settings
            // and then connected.
            cm.InitializeTiming();
            cm.Timing.Connect();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // cm is null if the window closes before loading; the manager stops before its
            // settings are saved.
            cm?.Stop();
            cm?.Settings.Save();
        }
    }
}
