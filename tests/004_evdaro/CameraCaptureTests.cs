using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.CameraCapture;
using Stubs.Peers;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.Cameras
{
    public class CameraList
    {
        [XmlElement(Type = typeof(DirectShowCameraCaptureSettings))]
        [XmlElement(Type = typeof(MjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(StaticJpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(AxisMjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(DaldemexOptiC3CameraSettings))]
        public CameraCaptureSettings[] Cameras { get; set; }
    }

    [TestClass]
    public class CameraCaptureTests
    {
        public static byte[] Jpeg(int width)
        {
            using (var bitmap = new Bitmap(width, 8))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static List<FrameCapturedEventArgs> Frames(CameraCapture camera)
        {
            var frames = new List<FrameCapturedEventArgs>();
            camera.FrameCaptured += (s, e) => { Assert.AreSame(camera, s); lock (frames) frames.Add(e); };
            return frames;
        }

        [TestMethod]
        public void MjpegCameraCapturesTheStreamsFrames()
        {
            var jpegs = new[] { Jpeg(16), Jpeg(24), Jpeg(32) };
            using (var source = new MjpegHttpSource(jpegs))
            {
                var camera = new MjpegCameraCapture(null, new MjpegCameraCaptureSettings { Url = source.Url });
                var frames = Frames(camera);
                camera.Start();
                Assert.IsTrue(WaitFor(() => frames.Count >= 3));
                camera.Stop();
                for (int i = 0; i < 3; i++)
                    CollectionAssert.AreEqual(jpegs[i], frames[i].Bytes);
                Assert.AreEqual(24, frames[1].Bitmap.Width);
                Assert.IsNull(frames[0].Timestamp);
                Assert.IsNotNull(frames[0].TimeReceived);

                var noBitmaps = new MjpegCameraCapture(null, new MjpegCameraCaptureSettings { Url = source.Url, GenerateBitmapSource = false });
                var plain = Frames(noBitmaps);
                noBitmaps.Start();
                Assert.IsTrue(WaitFor(() => plain.Count >= 1));
                noBitmaps.Stop();
                Assert.IsNull(plain[0].Bitmap);
            }

            var refused = new MjpegCameraCapture(null, new MjpegCameraCaptureSettings { Url = "http://127.0.0.1:" + FreePort() + "/" });
            var none = Frames(refused);
            refused.Start();
            Thread.Sleep(300);
            Assert.AreEqual(0, none.Count);
        }

        [TestMethod]
        public void AxisCameraReportsItsStreamAndSerialNumber()
        {
            using (var source = new MjpegHttpSource(new[] { Jpeg(16) }))
            {
                var camera = new AxisMjpegCameraCapture(null, new AxisMjpegCameraCaptureSettings { Host = "127.0.0.1", Url = source.Url });
                var events = new List<string>();
                camera.ConnectionStateChanged += (s, e) => { lock (events) events.Add(e.ConnectionState.ToString()); };
                camera.FrameCaptured += (s, e) => { lock (events) events.Add("frame"); };
                int queried = 0;
                camera.SerialNumberQueried += (s, e) => queried++;
                camera.Start();
                Assert.IsTrue(WaitFor(() => events.Contains("frame")));
                Assert.AreEqual("Connected", events[0]);
                source.Close();
                Assert.IsTrue(WaitFor(() => events.Contains("Disconnected")));
                camera.OnSerialNumberQueried();
                Assert.AreEqual(1, queried);
                camera.Stop();
            }
        }

        [TestMethod]
        public void StaticJpegCameraRepeatsTheFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, Jpeg(16));
            var camera = new StaticJpegCameraCapture(null, new StaticJpegCameraCaptureSettings { Filename = file, FrameInterval = 40 });
            var frames = Frames(camera);
            camera.Start();
            Thread.Sleep(250);
            camera.Stop();
            Assert.IsTrue(frames.Count >= 3, frames.Count.ToString());
            CollectionAssert.AreEqual(File.ReadAllBytes(file), frames[0].Bytes);
            Thread.Sleep(100);
            int stopped = frames.Count;
            Thread.Sleep(200);
            Assert.AreEqual(stopped, frames.Count);
            File.Delete(file);

            Assert.ThrowsExactly<FileNotFoundException>(() => new StaticJpegCameraCapture(null, new StaticJpegCameraCaptureSettings { Filename = file }).Start());
        }

        [TestMethod]
        public void StandInsCaptureAndFindNothing()
        {
            var directShow = new DirectShowCameraCapture(null, new DirectShowCameraCaptureSettings(), IntPtr.Zero);
            var frames = Frames(directShow);
            directShow.Start();
            directShow.Stop();
            Assert.AreEqual(0, frames.Count);

            int finished = 0;
            AxisDeviceManager.Instance.SearchFinished += (s, e) => finished++;
            AxisDeviceManager.Instance.BeginSearch();
            Assert.AreEqual(1, finished);
            Assert.IsFalse(AxisDeviceManager.Instance.DiscoveredDevices.Any());
        }

        [TestMethod]
        public void CameraSettingsRoundTripThroughXml()
        {
            var optiC3 = new DaldemexOptiC3CameraSettings { InstanceTag = new object() };
            optiC3.Settings.Host = "127.0.0.1";
            optiC3.Settings.ManualPreviewImageInterval = 250;
            var list = new CameraList
            {
                Cameras = new CameraCaptureSettings[] {
                    new DirectShowCameraCaptureSettings(), new MjpegCameraCaptureSettings { Url = "http://127.0.0.1/a" },
                    new StaticJpegCameraCaptureSettings { Filename = "a.jpg", FrameInterval = 20 },
                    new AxisMjpegCameraCaptureSettings { Host = "127.0.0.1", Url = "http://127.0.0.1/b", GenerateBitmapSource = false }, optiC3 }
            };
            var serializer = new XmlSerializer(typeof(CameraList));
            var text = new StringWriter();
            serializer.Serialize(text, list);
            Assert.IsFalse(text.ToString().Contains("InstanceTag"));
            var loaded = (CameraList)serializer.Deserialize(new StringReader(text.ToString()));
            CollectionAssert.AreEqual(list.Cameras.Select(c => c.GetType()).ToArray(), loaded.Cameras.Select(c => c.GetType()).ToArray());
            Assert.AreEqual("http://127.0.0.1/a", ((MjpegCameraCaptureSettings)loaded.Cameras[1]).Url);
            Assert.AreEqual(20, ((StaticJpegCameraCaptureSettings)loaded.Cameras[2]).FrameInterval);
            Assert.IsFalse(loaded.Cameras[3].GenerateBitmapSource);
            var opti = (DaldemexOptiC3CameraSettings)loaded.Cameras[4];
            Assert.AreEqual("127.0.0.1", opti.Settings.Host);
            Assert.AreEqual(250, opti.Settings.ManualPreviewImageInterval);
            Assert.IsFalse(opti.Settings.AlternateTimingPort.Enabled);
        }
    }
}
