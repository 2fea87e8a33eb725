/*
 * Tests for the camera capture classes against a local MJPEG HTTP source and a JPEG file on disk.
 * Frames subscribes to FrameCaptured before Start and gathers events under a lock, because they
 * arrive on the capture's own threads. It also checks that each event comes from the camera it was
 * attached to.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.CameraCapture;
using Stubs.Peers;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.Cameras
{
    [TestClass]
    public class CameraCaptureTests
    {
        /// <summary>
        /// Encodes a blank bitmap of the given width and 8 pixels high as JPEG bytes; the width
        /// alone tells a decoded frame's image apart.
        /// </summary>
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
                // The second frame decodes to the 24-pixel-wide image. Frames from this source
                // carry a receive time but no timestamp.
                Assert.AreEqual(24, frames[1].Bitmap.Width);
                Assert.IsNull(frames[0].Timestamp);
                Assert.IsNotNull(frames[0].TimeReceived);

                // With GenerateBitmapSource off, frames keep their bytes but get no decoded
                // Bitmap.
                var noBitmaps = new MjpegCameraCapture(null, new MjpegCameraCaptureSettings { Url = source.Url, GenerateBitmapSource = false });
                var plain = Frames(noBitmaps);
                noBitmaps.Start();
                Assert.IsTrue(WaitFor(() => plain.Count >= 1));
                noBitmaps.Stop();
                Assert.IsNull(plain[0].Bitmap);
            }

            // Nothing listens on the FreePort port: Start must not throw, and no frame may arrive.
            var refused = new MjpegCameraCapture(null, new MjpegCameraCaptureSettings { Url = "http://127.0.0.1:" + FreePort() + "/" });
            var none = Frames(refused);
            refused.Start();
            Thread.Sleep(300);
            Assert.AreEqual(0, none.Count);
        }

        [TestMethod]
        public void AxisCameraReportsItsStreamAndItsEnd()
        {
            using (var source = new MjpegHttpSource(new[] { Jpeg(16) }))
            {
                var camera = new AxisMjpegCameraCapture(null, new AxisMjpegCameraCaptureSettings { Host = "127.0.0.1", Url = source.Url });
                var events = new List<string>();
                camera.ConnectionStateChanged += (s, e) => { lock (events) events.Add(e.ConnectionState.ToString()); };
                camera.FrameCaptured += (s, e) => { lock (events) events.Add("frame"); };
                camera.Start();
                Assert.IsTrue(WaitFor(() => events.Contains("frame")));
                // Connected is reported before the first frame, and closing the source leads to
                // Disconnected.
                Assert.AreEqual("Connected", events[0]);
                source.Close();
                Assert.IsTrue(WaitFor(() => events.Contains("Disconnected")));
                camera.Stop();
            }
        }

        [TestMethod]
        public void StaticJpegCameraRepeatsTheFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, Jpeg(16));
            // The same file is delivered again and again; the test expects at least three frames
            // within 250 ms at an interval of 40.
            var camera = new StaticJpegCameraCapture(null, new StaticJpegCameraCaptureSettings { Filename = file, FrameInterval = 40 });
            var frames = Frames(camera);
            camera.Start();
            Thread.Sleep(250);
            camera.Stop();
            Assert.IsTrue(frames.Count >= 3, frames.Count.ToString());
            CollectionAssert.AreEqual(File.ReadAllBytes(file), frames[0].Bytes);
            // The pause lets a frame already in progress land before the count is taken, so the
            // later check sees nothing new after Stop.
            Thread.Sleep(100);
            int stopped = frames.Count;
            Thread.Sleep(200);
            Assert.AreEqual(stopped, frames.Count);
            File.Delete(file);

            // A missing file fails at Start, not at construction, and with exactly
            // FileNotFoundException.
            Assert.ThrowsExactly<FileNotFoundException>(() => new StaticJpegCameraCapture(null, new StaticJpegCameraCaptureSettings { Filename = file }).Start());
        }
    }
}
