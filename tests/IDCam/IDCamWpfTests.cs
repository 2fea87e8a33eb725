/*
 * Runs the program's WPF start on one STA thread, which the first test creates and every later
 * test reuses, since a process holds only one WPF Application. Each test body runs synchronously
 * on that thread with a fresh Window. Because the body occupies the dispatcher, its waits call
 * Pump so anything queued there still runs. Helpers give each test settings in a temporary folder
 * with a static JPEG camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Settings;
using IDCam.Packets;

namespace IDCam.Tests.Program
{
    /// <summary>
    /// The program's start as its window makes it. WPF does not run under Mono: there these tests
    /// are skipped.
    /// </summary>
    [TestClass]
    [TestCategory("Wpf")]
    [DoNotParallelize]
    public class IDCamWpfTests
    {
        [TestInitialize]
        public void RequireWpf()
        {
            // Type.GetType returns null instead of throwing when PresentationFramework cannot be
            // loaded, so the test is marked inconclusive.
            if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Assert.Inconclusive("WPF does not run here");
        }

        /// <summary>The dispatcher of the STA thread that owns the application.</summary>
        private static object ui;

        /// <summary>Runs the body with a new window on the thread that owns the program's App.</summary>
        private static void OnUiThread(Action<object> body)
        {
            // Only the first call starts the thread; later calls reuse its dispatcher and App.
            if (ui == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    // The App is made here so Application.Current belongs to this thread; ready is
                    // set only once ui holds the dispatcher the caller will use.
                    new App().InitializeComponent();
                    ui = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    // Runs until shutdown; IsBackground lets the test process exit without
                    // stopping it.
                    Dispatcher.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            ((Dispatcher)ui).Invoke(() => body(new Window()));
        }

        /// <summary>Runs what is queued on this thread's dispatcher.</summary>
        private static bool Pump()
        {
            // The nested frame ends once the Background-priority item runs, which is after any
            // items of higher priority already queued. It returns true so it can lead a WaitFor
            // condition joined with &&.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
            return true;
        }

        private static Settings NewSettings(string file, string folder)
        {
            string jpeg = Path.Combine(folder, "frame.jpg");
            // Jpeg(16) gives the picture whose bitmap width the frame-request test later expects
            // to be 16.
            File.WriteAllBytes(jpeg, IDCam.Tests.Cameras.CameraCaptureTests.Jpeg(16));
            // The path may not exist yet; the first test checks that Save later creates the file.
            var settings = XMLSettings.LoadFromFile<Settings>(file);
            Settings.Current = settings;
            settings.CompetitionLocation = Path.Combine(folder, "Competitions");
            settings.Cameras = new CameraCaptureSettings[] { new StaticJpegCameraCaptureSettings { Filename = jpeg } };
            return settings;
        }

        /// <summary>Starts a manager on a JPEG camera, records what it buffered into a new competition and selects its last frame.</summary>
        private static CameraManager RecordFrames(Settings settings, object window)
        {
            var cm = new CameraManager(evdaro.Assorted.Threading.GetUIObject(null), settings, (Window)window, evdaro.Logging.Logging.DefaultLogging);
            cm.Start();
            // More than five frames must be buffered before recording starts; each poll pumps the
            // dispatcher that this thread would otherwise block.
            Assert.IsTrue(TestUtil.WaitFor(() => Pump() && cm.FrameBuffer.FrameCount > 5));
            cm.StartRecord(RecordMarker.RecordReasons.Impulse);
            Assert.IsTrue(TestUtil.WaitFor(() => Pump() && !cm.IsRecording && cm.Competition.Frames.Count > 5, 10000));
            cm.Competition.GoToLastFrame();
            return cm;
        }

        private static bool Accepts(int port)
        {
            try
            {
                // The client is closed at once; a refused connection throws SocketException and
                // counts as not accepting.
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [TestMethod]
        public void StartMakesACompetitionAndServesThePorts()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            OnUiThread(window =>
            {
                string startup = Application.Current.StartupUri.OriginalString.TrimStart('/').ToLowerInvariant().Replace(".xaml", ".baml");
                using (var resources = new ResourceReader(typeof(App).Assembly.GetManifestResourceStream("IDCam.g.resources")))
                    Assert.IsTrue(resources.Cast<DictionaryEntry>().Any(r => (string)r.Key == startup), startup);

                var settings = NewSettings(Path.Combine(folder, "Settings.xml"), folder);
                var cm = new CameraManager(evdaro.Assorted.Threading.GetUIObject(null), settings, (Window)window, evdaro.Logging.Logging.DefaultLogging);
                cm.Start();
                // Start alone must have created exactly one .idc file, counted across all
                // subfolders.
                Assert.AreEqual(1, Directory.GetFiles(settings.CompetitionLocation, "*.idc", SearchOption.AllDirectories).Length);
                Assert.IsTrue(Accepts(8758) && Accepts(4448) && Accepts(8888));
                cm.Stop();
                cm.Competition.Close();
                Assert.IsFalse(Accepts(8758));
                settings.Save();
                Assert.IsTrue(File.Exists(Path.Combine(folder, "Settings.xml")));
            });
            Directory.Delete(folder, true);
        }

        [TestMethod]
        public void TheWindowShowsTheSelectedFrameFromTheStart()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // This test keeps Settings.xml in the base directory rather than in the temp folder,
            // and deletes it afterwards.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
            OnUiThread(window =>
            {
                var settings = NewSettings(file, folder);
                var cm = RecordFrames(settings, window);
                cm.Stop();
                cm.Competition.Close();
                settings.Save();

                // A new MainWindow, made after the manager was stopped and the settings saved,
                // must show a frame image on its own.
                var main = new MainWindow();
                main.Show();
                Assert.IsTrue(TestUtil.WaitFor(() => Pump() && ((System.Windows.Controls.Image)main.FindName("FrameImage")).Source != null));
                main.Close();
            });
            File.Delete(file);
        }

        [TestMethod]
        public void AFrameRequestOn8758GetsTheSelectedFrameFromTheDatabase()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            OnUiThread(window =>
            {
                var cm = RecordFrames(NewSettings(Path.Combine(folder, "Settings.xml"), folder), window);
                Assert.IsTrue(cm.Competition.UsesDatabaseForImages);
                var client = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpClient("127.0.0.1", 8758, true));
                var frames = new List<Frame>();
                client.ObjectReceived += (s, e) => { lock (frames) frames.Add((Frame)e.Object); };
                client.Connect();
                // The request is sent only once the manager's port counts the client; otherwise it
                // could go unanswered.
                Assert.IsTrue(TestUtil.WaitFor(() => Pump() && cm.CommunicationPort.ConnectedClients.Count == 1));
                FrameMarker selected = cm.Competition.SelectedFrameMarker;
                client.Send(new RequestFrame());
                Assert.IsTrue(TestUtil.WaitFor(() => Pump() && frames.Count == 1));
                client.Disconnect();
                cm.Stop();
                cm.Competition.Close();
                Assert.AreEqual(selected.Timestamp.Value, frames[0].Timestamp.Value);
                // The value 16 matches the width of the JPEG that NewSettings wrote.
                Assert.AreEqual(16, frames[0].Bitmap.Width);
            });
            Directory.Delete(folder, true);
        }
    }
}
