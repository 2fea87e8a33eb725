using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.CameraCapture;
using evdaro.Settings;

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
            if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Assert.Inconclusive("WPF does not run here");
        }

        /// <summary>Runs the body on an STA thread that owns the application and a window.</summary>
        private static void OnUiThread(Action<object> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    if (System.Windows.Application.Current == null)
                        new System.Windows.Application();
                    body(new System.Windows.Window());
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        private static bool Accepts(int port)
        {
            try
            {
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
            string jpeg = Path.Combine(folder, "frame.jpg");
            File.WriteAllBytes(jpeg, IDCam.Tests.Cameras.CameraCaptureTests.Jpeg(16));
            OnUiThread(window =>
            {
                var settings = XMLSettings.LoadFromFile<Settings>(Path.Combine(folder, "Settings.xml"));
                Settings.Current = settings;
                settings.CompetitionLocation = Path.Combine(folder, "Competitions");
                settings.Cameras = new CameraCaptureSettings[] { new StaticJpegCameraCaptureSettings { Filename = jpeg } };
                var cm = new CameraManager(evdaro.Assorted.Threading.GetUIObject(null), settings, (System.Windows.Window)window, evdaro.Logging.Logging.DefaultLogging);
                cm.Start();
                Assert.AreEqual(1, Directory.GetFiles(settings.CompetitionLocation, "*.idc", SearchOption.AllDirectories).Length);
                Assert.IsTrue(Accepts(8758) && Accepts(4448) && Accepts(8888));
                cm.Stop();
                Assert.IsFalse(Accepts(8758));
                settings.Save();
                Assert.IsTrue(File.Exists(Path.Combine(folder, "Settings.xml")));
            });
            Directory.Delete(folder, true);
        }
    }
}
