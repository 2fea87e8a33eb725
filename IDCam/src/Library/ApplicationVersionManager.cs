/*
 * Works out which license tier the application runs under (Evaluation, Demo, Daldemex_Camera or
 * Professional_Dongle) from an attached dongle, the dongle licenses in the OptiC3 XML file, camera
 * serial numbers checked against CSV minimum lists, and the timing port. The constructor hooks
 * camera, dongle, device-search and UDP-discovery events, fills per-camera flag dictionaries and
 * starts a background thread that reads missing serial numbers from the ARP table. Every one of
 * these paths ends in UpdateCurrentVersion, which rebuilds Status and picks the tier. When the
 * tier changes, DesaktivateApplication starts or stops the one-minute demo timer and raises
 * ApplicationVersionChanged. A timer tick while in Demo shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using PelraVik.OptiC3;
using evdaro.CameraCapture;
using evdaro.Dongle;
using evdaro.AdditionalTimingLibrary;
using evdaro.DaldemexDongle;
using evdaro.Assorted;
using evdaro.Logging;

namespace IDCam.Library
{
    public class ApplicationVersionManager : INotifyPropertyChanged
    {
        public enum ApplicationVersions
        {
            Evaluation,
            Demo,
            Daldemex_Camera,
            Professional_Dongle
        }

        public ApplicationVersions CurrentApplicationVersion => _currentApplicationVersion;
        /// <summary>
        /// Starts as Demo, so a computed tier counts as a change only when it differs from Demo.
        /// </summary>
        private ApplicationVersions _currentApplicationVersion = ApplicationVersions.Demo;
        /// <summary>
        /// IP addresses from the device search, kept without duplicates.
        /// </summary>
        public List<string> DiscoveredAxisIps = new List<string>();
        /// <summary>
        /// UDP discovery results, kept without duplicate MAC addresses. UpdateCurrentVersion looks
        /// cameras up here by address to find the MAC needed for the per-camera license check.
        /// </summary>
        public List<CameraDiscoveredEventArgs> DiscoveredOptiC3s = new List<CameraDiscoveredEventArgs>();
        private AxisDeviceManager _deviceManager;
        private UdpDiscovery _udpDiscovery;
        private evdaro.Dongle.DongleManager _dongleManager;
        /// <summary>
        /// Loaded once in the constructor. The private getter-only property cannot be reassigned,
        /// so a later download is read only by a new instance.
        /// </summary>
        private List<SerialNumberAndVersion> MinimumAxisSerialNumbers { get; }
        private List<SerialNumberAndVersion> MinimumEvdaroSerialNumbers { get; }
        private CameraManager _cameraManager;
        /// <summary>
        /// Turns true on the first record-state change and never resets. When the firmware check
        /// fails, it decides between Evaluation (false) and Demo (true).
        /// </summary>
        private bool _recordHasBeenPushed;
        /// <summary>
        /// Holds one entry per AxisMjpegCameraCapture, added with false in the constructor. The
        /// value is set by IsFirmwareSupported against the Axis minimum list. Entries whose camera
        /// has no serial number are the ones the ARP polling thread works on.
        /// </summary>
        private Dictionary<AxisMjpegCameraCapture, bool> _cameraToFirmwareIsGreaterThanMinimumFirmware = new Dictionary<AxisMjpegCameraCapture, bool>();
        /// <summary>
        /// Only the count of this dictionary is read, to make the tracked cameras add up to the
        /// total camera count.
        /// </summary>
        private Dictionary<DaldemexOptiC3Camera, bool> _daldemexCameraDiscoveredDictionary = new Dictionary<DaldemexOptiC3Camera, bool>();
        /// <summary>
        /// Holds the same cameras as the firmware dictionary, but each one is checked against the
        /// Evdaro minimum list instead.
        /// </summary>
        private Dictionary<AxisMjpegCameraCapture, bool> _cameraToSerialNumberGreaterThanMinimumFirmware = new Dictionary<AxisMjpegCameraCapture, bool>();
        private bool _hasDongle;
        private evdaro.AdditionalTimingLibrary.DongleManager _daldemexDongleManager;
        private string SerialNumbersFilename { get; } = "SerialNumbers.csv";
        private string _daldemexDonglesFilename;
        private string DbnetSerialNumbersFilename { get; } = "DbnetSerialNumbers.csv";
        /// <summary>
        /// Runs only while the tier is Demo. Its first tick, one minute in, ends the application.
        /// </summary>
        private DispatcherTimer _demoTimer;
        /// <summary>
        /// Set just before shutdown when the demo time runs out.
        /// </summary>
        public bool ExpirationTimeout;

        public ApplicationVersionManager(CameraManager cameraManager)
        {
            // Must be assigned first, because the CSV filename properties below build their paths
            // from _cameraManager.Settings.
            _cameraManager = cameraManager;
            _cameraManager.RecordStateChanged += _cameraManagerOnRecordStateChanged;
            MinimumAxisSerialNumbers = SerialNumberAndVersion.FromCsv(MinimumAxisSerialNamberFilename);
            MinimumEvdaroSerialNumbers = SerialNumberAndVersion.FromCsv(MinimumEvdaroSerialNamberFilename);

            _demoTimer = new DispatcherTimer();
            _demoTimer.Interval = TimeSpan.FromMinutes(1);
            _demoTimer.Tick += _demoTimerOnTick;

            _dongleManager = new evdaro.Dongle.DongleManager(2, 512*256, false);
            _dongleManager.DongleStateChanged += _dongleManagerOnDongleStateChanged;
            // Reads the current dongle state once so that a dongle already plugged in counts. The
            // dictionaries are still empty at this point. Without a dongle, both minimum checks
            // fail, no record has been pushed, and the tier moves from Demo to Evaluation.
            _dongleManagerOnDongleStateChanged(_dongleManager.IsValidLicenseAttached);
            // Until this line runs, _daldemexDongleManager is null and UpdateCurrentVersion skips
            // the license block.
            LoadDaldemexDongle();

            _deviceManager = AxisDeviceManager.Instance;
            _deviceManager.Logging = cameraManager.Logging;
            _deviceManager.SearchFinished += _deviceManager_SearchFinished;
            _deviceManager.DeviceDiscovered += _deviceManager_DeviceDiscovered;
            _udpDiscovery = new UdpDiscovery();
            _udpDiscovery.Logging = cameraManager.Logging;
            _udpDiscovery.CameraDiscovered += _udpDiscovery_CameraDiscovered;

            SearchForOptiC3Cameras();

            // Only AxisMjpegCameraCapture and DaldemexOptiC3Camera cameras are tracked. Any other
            // camera type keeps the tracked counts below Cameras.Count, so both minimum checks
            // fail.
            foreach (var c in cameraManager.Cameras)
            {
                var cam = c as AxisMjpegCameraCapture;
                if (cam != null)
                {
                    _cameraToFirmwareIsGreaterThanMinimumFirmware.Add(cam, false);
                    _cameraToSerialNumberGreaterThanMinimumFirmware.Add(cam, false);
                    // A camera reaching Connected starts a device search, and a queried serial
                    // number recomputes its flags.
                    cam.ConnectionStateChanged += _cameraOnConnectionStateChanged;
                    cam.SerialNumberQueried += _applicationVersionCameraHandler;
                }

                var cam2 = c as DaldemexOptiC3Camera;
                if (cam2 != null)
                {
                    _daldemexCameraDiscoveredDictionary.Add(cam2, true);
                }
            }

            // Re-evaluates now that every camera is registered in the dictionaries.
            UpdateCurrentVersion();
        }

        private void SearchForOptiC3Cameras()
        {
            // A background thread, so the endless polling loop does not keep the process alive on
            // exit.
            new Thread(SearchOptiC3Cameras) {IsBackground = true}.Start();
        }

        /// <summary>
        /// Every 10 seconds, each tracked camera with an empty serial number is handled in turn.
        /// Its host is pinged so its address enters the ARP cache. After 200 ms, "arp -a" runs and
        /// each output line that contains the host IP is scanned.
        /// </summary>
        private void SearchOptiC3Cameras()
        {
            // Matches "Serial Number" followed by at least one character, up to the end of the
            // line.
            Regex serialRegex = new Regex(@"Serial Number (.)+");

            while (true)
            {
                try
                {
                    // ToList takes a snapshot, because OnSerialNumberQueried reaches
                    // _applicationVersionCameraHandler, which writes into this same dictionary
                    // during the loop.
                    foreach (var keyValuePair in _cameraToFirmwareIsGreaterThanMinimumFirmware
                        .Where(keyValuePair => StringExtensions.IsNullOrEmpty(keyValuePair.Key.SerialNumber)).ToList())
                    {
                        var camera = keyValuePair.Key;

                        string ip = camera.Settings.Host;
                        try
                        {
                            Ping ping = new Ping();
                            ping.Send(ip);
                            Thread.Sleep(200);
                            Process p = new Process
                            {
                                StartInfo = new ProcessStartInfo
                                {
                                    FileName = "arp",
                                    Arguments = "-a",
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true
                                }
                            };
                            p.Start();
                            while (!p.StandardOutput.EndOfStream)
                            {
                                string line = p.StandardOutput.ReadLine();
                                if (line.Contains(ip))
                                {
                                    Match lineMatch = serialRegex.Match(line);
                                    if (lineMatch.Success)
                                    {
                                        // Removes the dashes and the prefix, then upper-cases the
                                        // rest. For example, "Serial Number 00-40-8c-aa-bb-cc"
                                        // becomes "00408CAABBCC".
                                        var mac = lineMatch.Value.Replace("-", "").Replace("Serial Number ", "")
                                            .ToUpper();
                                        camera.SerialNumber = mac;
                                        camera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.Queried;
                                        // Raising this event computes the camera's two minimum
                                        // flags through _applicationVersionCameraHandler.
                                        camera.OnSerialNumberQueried();
                                        // Runs on the UI thread, because UpdateCurrentVersion
                                        // starts timers and raises events that the UI handles.
                                        Application.Current.Dispatcher.Invoke(UpdateCurrentVersion);
                                    }
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            return;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    Thread.Sleep(10000);
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void LoadDaldemexDongle()
        {
            var settingsFilename = "OptiC3Dongles.XML";
            // The XML file sits in the same folder as the camera manager's settings file.
            _daldemexDonglesFilename = Path.Combine(Path.GetDirectoryName(_cameraManager.Settings.SettingsFilename),
                settingsFilename);
            // On a repeated call, the additional dongles of the previous manager carry over into
            // the new one.
            var donglesBckup = _daldemexDongleManager?.AdditionalDongles;
            _daldemexDongleManager = new evdaro.AdditionalTimingLibrary.DongleManager(_daldemexDonglesFilename, settingsFilename);
            if (donglesBckup != null)
            {
                _daldemexDongleManager.AdditionalDongles = donglesBckup;
            }
        }
        public void DownloadOptiC3Dongles()
        {
            // Overwrites the local XML file. The already-loaded dongle manager is not rebuilt
            // here, and download or write errors reach the caller.
            var uri = new Uri("http://downloads.example/Camera/Downloads/OptiC3Dongles.XML");
            WebClient c = new WebClient();
            var data = c.DownloadData(uri);
            File.WriteAllBytes(_daldemexDonglesFilename, data);
        }

        public void BeginSearchForDaldemexOptiC3Cameras()
        {
            // Results arrive through _udpDiscovery_CameraDiscovered.
            _udpDiscovery.StartDiscovery();
        }

        private void _udpDiscovery_CameraDiscovered(object sender, CameraDiscoveredEventArgs e)
        {
            // Marshals onto the camera manager's dispatcher, so the list and the tier are only
            // changed on that thread.
            _cameraManager.Dispatcher.Invoke(() =>
            {
                _cameraManager.Logging.LogLine("_udpDiscovery_CameraDiscovered: Ip-Adresse: " + e.Address +
                                               ", Version: " + e.Version + ", UserName: " + e.UserName + ", MAC: " +
                                               e.MacAddress);
                try
                {
                    // Adds a camera only if its MAC address is new, though the tier is
                    // re-evaluated for every discovery. Exceptions are swallowed so discovery
                    // keeps running.
                    if (DiscoveredOptiC3s.FirstOrDefault(c => c.MacAddress == e.MacAddress) == null)
                    {
                        DiscoveredOptiC3s.Add(e);
                    }

                    UpdateCurrentVersion();
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }

        private void _deviceManager_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            UpdateDevice(e.Device);
        }

        private void _deviceManager_SearchFinished(object sender, SearchFinishedEventArgs e)
        {
        }

        /// <summary>
        /// Logs a notice if no configured camera uses the new device's IP. It then walks every
        /// discovered device, not just the new one, and copies each serial number into the
        /// configured camera with the same host.
        /// </summary>
        private void UpdateDevice(DiscoveredDevice device)
        {
            if (_cameraManager.Cameras.FirstOrDefault(cam =>
                    cam is AxisMjpegCameraCapture &&
                    (cam as AxisMjpegCameraCapture).Settings.Host == device.IpAddress) == null)
            {
                _cameraManager.Logging.Log(LogTypes.Information,
                    "Max, your IpCam got the IP-Address: " + device.IpAddress +
                    ". If it doesn't work, please change your IP-Network.");
            }

            foreach (DiscoveredDevice discoveredDevice in _deviceManager.DiscoveredDevices)
            {
                if (DiscoveredAxisIps.FirstOrDefault(c => c == discoveredDevice.IpAddress) == null)
                    DiscoveredAxisIps.Add(discoveredDevice.IpAddress);
                // FirstOrDefault on a KeyValuePair sequence returns a pair with a null Key when no
                // camera matches, which the null check relies on.
                KeyValuePair<AxisMjpegCameraCapture, bool> keyValuePair1 =
                    _cameraToSerialNumberGreaterThanMinimumFirmware.FirstOrDefault(
                        c => c.Key.Settings.Host == discoveredDevice.IpAddress);
                if (keyValuePair1.Key != null)
                {
                    // Both dictionaries hold the same cameras, so a matched camera gets its serial
                    // number set and the event raised once for each dictionary.
                    keyValuePair1.Key.SerialNumber = discoveredDevice.SerialNumber;
                    keyValuePair1.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.Queried;
                    keyValuePair1.Key.OnSerialNumberQueried();
                }

                KeyValuePair<AxisMjpegCameraCapture, bool> keyValuePair2 =
                    _cameraToFirmwareIsGreaterThanMinimumFirmware.FirstOrDefault(
                        c => c.Key.Settings.Host == discoveredDevice.IpAddress);
                if (keyValuePair2.Key != null)
                {
                    keyValuePair2.Key.SerialNumber = discoveredDevice.SerialNumber;
                    keyValuePair2.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.Queried;
                    keyValuePair2.Key.OnSerialNumberQueried();
                }
            }

            Application.Current.Dispatcher.Invoke(() => UpdateCurrentVersion());
        }

        private void _cameraManagerOnRecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            // Only the first record-state change matters, because the flag never resets.
            if (!_recordHasBeenPushed)
            {
                RemoveNeedForPushRecord();
            }
        }

        private void _dongleManagerOnDongleStateChanged(bool isAttached)
        {
            _hasDongle = isAttached;
            UpdateCurrentVersion();
        }

        /// <summary>
        /// True only when at least one camera is tracked, the tracked Axis and OptiC3 cameras
        /// together make up every camera, and every Axis firmware flag is true. For example, 2 Axis
        /// cameras plus 1 OptiC3 camera out of 3 in total, with both flags true, gives true. With
        /// only OptiC3 cameras, All over an empty set also gives true.
        /// </summary>
        private bool FirmwareIsAboveMinimumVersions
        {
            get
            {
                var numberOfCameras = _cameraToFirmwareIsGreaterThanMinimumFirmware.Count;
                if ((numberOfCameras > 0 || _daldemexCameraDiscoveredDictionary.Count > 0) &&
                    numberOfCameras + _daldemexCameraDiscoveredDictionary.Count ==
                    _cameraManager.Cameras.Count)
                {
                    return _cameraToFirmwareIsGreaterThanMinimumFirmware.All(c => c.Value);
                }

                return false;
            }
        }

        /// <summary>
        /// False when there are no Axis cameras, because the loop body never runs. Otherwise it is
        /// true only when every camera is an Axis camera and all of their Evdaro flags are true.
        /// </summary>
        private bool SerialNumberIsAboveMinimumVersions
        {
            get
            {
                var numberOfCameras = _cameraToSerialNumberGreaterThanMinimumFirmware.Count;
                for (int i = 0; i < numberOfCameras; i++)
                {
                    if (_cameraToSerialNumberGreaterThanMinimumFirmware.Count == _cameraManager.Cameras.Count)
                    {
                        return _cameraToSerialNumberGreaterThanMinimumFirmware.All(c => c.Value);
                    }
                }

                return false;
            }
        }

        private void _cameraOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Once the top tier is reached, further connections start no search.
            if (_currentApplicationVersion ==
                ApplicationVersions.Professional_Dongle) return;
            switch (e.ConnectionState)
            {
                case ConnectionStateChangedEventArgs.ConnectionStates.Connected:
                    var axis = sender as AxisMjpegCameraCapture;
                    // A sender that is not an Axis camera arrives as null, so the search starts
                    // without marking any camera.
                    BeginSearchForAxisCameras(axis);
                    break;
            }
        }

        public void BeginSearchForAxisCameras(AxisMjpegCameraCapture camera = null)
        {
            if (camera != null)
            {
                // Marks the camera as searching and notifies listeners before the search, so the
                // state shows until UpdateDevice sets it to Queried.
                camera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.Searching;
                camera.OnSerialNumberQueried();
            }

            _deviceManager.BeginSearch();
        }

        private void _applicationVersionCameraHandler(object sender, EventArgs e)
        {
            // In the top tier, flags stop updating and no re-evaluation runs from this handler.
            if (_currentApplicationVersion == ApplicationVersions.Professional_Dongle)
                return;
            var axis = sender as AxisMjpegCameraCapture;
            if (axis != null)
            {
                // The indexer adds the camera if it is not yet a key, so a camera that was not
                // registered in the constructor would join the counts here.
                _cameraToFirmwareIsGreaterThanMinimumFirmware[axis] =
                    SerialNumberAndVersion.IsFirmwareSupported(axis.SerialNumber, MinimumAxisSerialNumbers);
                _cameraToSerialNumberGreaterThanMinimumFirmware[axis] =
                    SerialNumberAndVersion.IsFirmwareSupported(axis.SerialNumber, MinimumEvdaroSerialNumbers);
            }

            UpdateCurrentVersion();
        }

        private void _demoTimerOnTick(object sender, EventArgs e)
        {
            // Checks the tier again, and BeginInvoke queues the shutdown instead of running it
            // inside the tick.
            if (_currentApplicationVersion == ApplicationVersions.Demo)
            {
                Application.Current.Dispatcher.BeginInvoke((Action) DemoIsFinished);
            }
        }

        private string MinimumAxisSerialNamberFilename =>
            Path.Combine(Path.GetDirectoryName(_cameraManager.Settings.SettingsFilename), SerialNumbersFilename);

        public void DownloadDaldemexSerialNumbersFromInternet()
        {
            var uri = new Uri("http://downloads.example/Camera/Downloads/" + SerialNumbersFilename);
            WebClient c = new WebClient();
            var data = c.DownloadData(uri);
            // Replaces the Axis minimum CSV beside the settings file. Errors reach the caller.
            File.WriteAllBytes(MinimumAxisSerialNamberFilename, data);
        }


        private string MinimumEvdaroSerialNamberFilename => Path.Combine(
            Path.GetDirectoryName(_cameraManager.Settings.SettingsFilename), DbnetSerialNumbersFilename);

        public void DownloadEvdaroSerialNumbersFromInternet()
        {
            var uri = new Uri("http://downloads.example/Camera/Downloads/" + DbnetSerialNumbersFilename);
            WebClient c = new WebClient();
            var data = c.DownloadData(uri);
            // Replaces the Evdaro minimum CSV in the same folder.
            File.WriteAllBytes(MinimumEvdaroSerialNamberFilename, data);
        }

        private bool AllCamerasAreDaldemexOptiC3 => _cameraManager.Timing.TimingPort.AllArePelraVikDevice;

        public void UpdateCurrentVersion()
        {
            // Kept so that DesaktivateApplication runs only when the tier actually changes.
            var oldVersion = _currentApplicationVersion;
            List<string> myStatusInformation = new List<string>();
            myStatusInformation.Add($@"{_cameraManager.Cameras.Count} Camera(s)");
            var axisCameras = _cameraManager.Cameras
                .Where(c => c is AxisMjpegCameraCapture)
                .Cast<AxisMjpegCameraCapture>().ToList();
            if (axisCameras.Any())
            {
                myStatusInformation.Add($@"{axisCameras.Count()} IP-Camera(s):");
                // A camera without a serial number has not yet been found by the device search or
                // the ARP poll.
                if (axisCameras.Any(c => StringExtensions.IsNullOrEmpty(c.SerialNumber)))
                {
                    myStatusInformation.Add("");
                    myStatusInformation.Add("!!! Some IP-Cameras were not found !!!");
                    myStatusInformation.Add("");
                }
            }

            var daldemexCameras = _cameraManager.Cameras.Where(c => c is DaldemexOptiC3Camera)
                .Cast<DaldemexOptiC3Camera>().ToList();
            if (daldemexCameras.Any())
            {
                myStatusInformation.Add($@"{daldemexCameras.Count} OptiC3 Camera(s):");
            }

            myStatusInformation.Add("");
            var needsToChange = false;

            if (_daldemexDongleManager != null)
            {
                // A license bit for the USB dongles covers all OptiC3 cameras, so the per-camera
                // check is skipped.
                if ((_daldemexDongleManager.GetAllLicensesForAttachedUsbDongles() &
                     LicenseTypes.TimingClassic2D) == LicenseTypes.TimingClassic2D)
                {
                    myStatusInformation.Add("OptiCInOne Lite mit Dongle entdeckt!");
                }
                else
                {
                    foreach (var camera in daldemexCameras)
                    {
                        // Cameras not yet found by UDP discovery have no MAC and are skipped. They
                        // cannot force Demo here.
                        var mac = DiscoveredOptiC3s
                            .FirstOrDefault(c => c.Address == camera.Settings.Settings.Host)?.MacAddress;

                        if (mac != null)
                        {
                            var hasLicenseForCamera = (_daldemexDongleManager.GetLicensesForCamera(mac) &
                                                       LicenseTypes.TimingClassic2D) == LicenseTypes.TimingClassic2D;
                            myStatusInformation.Add(camera.Settings.Settings.Host + " hat die MAC-Addresse " + mac + ". " +
                                                    (hasLicenseForCamera
                                                        ? "Lizenz vorhanden."
                                                        : "Die Lizenz lässt sich kaufen unter: https://shop.example/oc3/Licensing/Index"));
                            if (!hasLicenseForCamera)
                            {
                                // Only an unlicensed camera set to high-speed 2D forces Demo.
                                // needsToChange then bypasses the rest of the tier cascade.
                                if (camera.Settings.Settings.IsHighSpeed2D)
                                {
                                    myStatusInformation.Add(
                                        "Zum Betrieb der 2D-Hochgeschwindigkeit benötigen Sie eine valide Lizenz!");
                                    _currentApplicationVersion = ApplicationVersions.Demo;
                                    needsToChange = true;
                                }
                            }
                        }
                    }
                }
            }

            // The checks run in this order: a dongle gives Professional_Dongle. Failing that, all
            // Axis serial numbers at the minimum give Professional_Dongle. Failing that, firmware
            // at the minimum gives Daldemex_Camera if every timing device is PelraVik, otherwise
            // Demo. Failing all three, the tier is Demo after a record, otherwise Evaluation. For
            // example, no dongle, an OptiC3 camera plus an Axis camera with a passing firmware
            // flag, and a mixed timing port gives Demo.
            if (!needsToChange)
            {
                if (_hasDongle)
                {
                    myStatusInformation.Add("DAU-Dongle attached => Vollversion!");
                    _currentApplicationVersion = ApplicationVersions.Professional_Dongle;
                }
                else
                {
                    myStatusInformation.Add("Kein DAU-Dongle attached!");

                    if (SerialNumberIsAboveMinimumVersions)
                    {
                        myStatusInformation.Add("Alle IP-Kameras haben die Minimal-Seriennummer!");
                        _currentApplicationVersion = ApplicationVersions.Professional_Dongle;
                    }
                    else
                    {
                        myStatusInformation.Add("Nicht alle IP-Kameras haben die Minimal-Seriennummer!");

                        bool firmwareVersiionsAreOk = FirmwareIsAboveMinimumVersions;
                        if (firmwareVersiionsAreOk)
                        {
                            myStatusInformation.Add("Alle Kameras haben die Minimalversion!");
                            if (AllCamerasAreDaldemexOptiC3)
                            {
                                myStatusInformation.Add("Alle Zeitmessgeräte sind DALDEMEX-Geräte!");
                                _currentApplicationVersion = ApplicationVersions.Daldemex_Camera;
                            }
                            else
                            {
                                myStatusInformation.Add("Nicht alle Zeitmessgeräte sind DALDEMEX-Geräte!");
                                _currentApplicationVersion = ApplicationVersions.Demo;
                            }
                        }
                        else
                        {
                            myStatusInformation.Add("Nicht alle Kameras haben die Minimalversion!");

                            if (_recordHasBeenPushed)
                            {
                                _currentApplicationVersion = ApplicationVersions.Demo;
                            }
                            else
                            {
                                _currentApplicationVersion = ApplicationVersions.Evaluation;
                            }
                        }
                    }
                }
            }

            // Status is replaced by one line per collected message.
            Status = String.Join(System.Environment.NewLine, myStatusInformation);

            if (oldVersion != _currentApplicationVersion)
            {
                DesaktivateApplication();
            }
        }

        private string _status;

        public string Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        private void DesaktivateApplication()
        {
            // Any tier other than Demo stops the timer, so leaving Demo cancels the pending
            // shutdown.
            switch (_currentApplicationVersion)
            {
                case ApplicationVersions.Demo:
                    _demoTimer.Start();
                    break;
                default:
                    _demoTimer.Stop();
                    break;
            }

            // Only AllTimingDevicesAvailable is announced as changed.
            Events.OnEvent(ApplicationVersionChanged, this,
                new ApplicationVersionChangedEventArgs() {ApplicationVersion = CurrentApplicationVersion});
            OnPropertyChanged("AllTimingDevicesAvailable");
        }

        public event EventHandler<ApplicationVersionChangedEventArgs> ApplicationVersionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string p)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }

        /// <summary>
        /// Both availability flags hold only in the top tier.
        /// </summary>
        public bool AllTimingDevicesAvailable =>
            _currentApplicationVersion == ApplicationVersions.Professional_Dongle;

        public bool AllCamerasAvailable =>
            _currentApplicationVersion == ApplicationVersions.Professional_Dongle;

        public int MaximumCamerasCount => Int32.MaxValue;


        /// <summary>
        /// One-way: once called, later evaluations that fail the firmware check give Demo instead
        /// of Evaluation.
        /// </summary>
        internal void RemoveNeedForPushRecord()
        {
            _recordHasBeenPushed = true;
            UpdateCurrentVersion();
        }

        /// <summary>
        /// Builds "AXIS:;" followed by serial;firmware; pairs, then a newline, then the same for
        /// the Evdaro list. For example, one Axis entry "123"/"5.0" and an empty Evdaro list give
        /// "AXIS:;123;5.0;\nEVDARO:;".
        /// </summary>
        public string GetSerialNumbersString()
        {
            string r = "";
            r += @"AXIS:;";
            foreach (var s in MinimumAxisSerialNumbers)
            {
                r += $"{s.SerialNumber};{s.FirmwareVersion};";
            }

            r += "\nEVDARO:;";
            foreach (var s in MinimumEvdaroSerialNumbers)
            {
                r += $"{s.SerialNumber};{s.FirmwareVersion};";
            }

            return r;
        }

        void DemoIsFinished()
        {
            // Stops the timer first so that no further tick queues another shutdown.
            // ExpirationTimeout is then set before the application exits.
            _demoTimer.Stop();
            ExpirationTimeout = true;
            Application.Current.Shutdown();
        }
    }
}
