/*
 * Tests the camera class that wraps OptiC3 against local peers: a timing port, a control peer and
 * a JPEG frame publisher. The first test checks frames with and without header data, impulses,
 * sync replies, and that Stop closes the timing link. The second starts with no peers and checks
 * that reconnect attempts end at Stop. Each test ends with NetMQConfig.Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.CameraCapture;
using evdaro.Competition;
using NetMQ;
using Stubs.Peers;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.OptiC3Camera
{
    [TestClass]
    [DoNotParallelize]
    public class DaldemexOptiC3CameraTests
    {
        /// <summary>
        /// Microseconds since 1970 at 10:00 on a fixed day, computed as the difference of two
        /// unspecified-kind DateTimes in milliseconds, times 1000, so no time zone shifts it.
        /// </summary>
        private static readonly long TenOClock = (long)(new DateTime(2024, 5, 1, 10, 0, 0) - new DateTime(1970, 1, 1)).TotalMilliseconds * 1000;

        [TestMethod]
        public void OptiC3CameraGivesFramesTimesAndSyncs()
        {
            var timingPeer = new CameraTimingPort();
            var controlPeer = new OptiC3ControlPeer();
            var publisher = new JpegFramePublisher();
            var settings = new DaldemexOptiC3CameraSettings();
            settings.Settings.Host = "127.0.0.1";
            var camera = new DaldemexOptiC3Camera(null, settings, evdaro.Logging.Logging.DefaultLogging);
            var frames = new List<FrameCapturedEventArgs>();
            var times = new List<TimeReceivedEventArgs>();
            var syncs = new List<CameraSyncChangedEventArgs>();
            camera.FrameCaptured += (s, e) => { Assert.AreSame(camera, s); lock (frames) frames.Add(e); };
            camera.TimeReceived += (s, e) => { lock (times) times.Add(e); };
            camera.SyncChanged += (s, e) => { lock (syncs) syncs.Add(e); };
            try
            {
                // A frame with sequence number 42 goes out repeatedly, so one arrives whenever the
                // camera's subscription is ready; NetMQ drops what is published before that.
                publisher.StartRepeating(JpegFramePublisher.BuildFrame(TenOClock, 42, 0));
                camera.Start();
                Assert.IsTrue(WaitFor(() => frames.Count > 0, 3000));
                FrameCapturedEventArgs frame = frames[0];
                Assert.AreEqual(42, frame.SequenceNr);
                Assert.AreEqual(new DateTime(2024, 5, 1, 10, 0, 0), frame.OptiC3UnixTimestamp);
                Assert.AreEqual(new Time("10:00:00", true).Value, frame.Timestamp.Value);
                Assert.AreEqual(frame.Timestamp.Value, ImageAndDataReceivedEventArgs.lastTimestamp.Value);
                Assert.IsNotNull(frame.Bitmap);

                publisher.Stop();
                lock (frames) frames.Clear();
                // A plain JPEG without the frame header still gives a frame, but with no timestamp
                // and sequence number 0.
                publisher.Publish(IDCam.Tests.Cameras.CameraCaptureTests.Jpeg(16));
                Assert.IsTrue(WaitFor(() => frames.Count > 0));
                Assert.IsNull(frames[0].Timestamp);
                Assert.AreEqual(0, frames[0].SequenceNr);

                Assert.IsTrue(WaitFor(() => timingPeer.Lines.Contains("WTN1"), 5000));
                // Of the three impulses on channel 1, the one marked c gives no time, so two
                // arrive. SS1 then SS2 give only one sync event, carrying 12:34:58, the latest
                // impulse time.
                timingPeer.PushImpulse(' ', 1, false, "12:34:56.7890");
                timingPeer.PushImpulse('c', 1, false, "12:34:57.0000");
                timingPeer.PushImpulse(' ', 1, true, "12:34:58.0000");
                timingPeer.PushLine("SS1");
                timingPeer.PushLine("SS2");
                Assert.IsTrue(WaitFor(() => times.Count == 2 && syncs.Count == 1));
                Assert.AreEqual("C1", times[0].Channel);
                Assert.IsFalse(times[0].Flanke);
                Assert.AreEqual(new Time("12:34:56.789", true).Value, times[0].Timestamp.Value);
                Assert.IsTrue(times[1].Flanke);
                Assert.AreEqual(new Time("12:34:58", true).Value, syncs[0].Time.Value);

                // Stop must close the timing connection; the second Stop in finally must then be
                // harmless.
                camera.Stop();
                Assert.IsTrue(timingPeer.WaitForClose(3000));
            }
            finally
            {
                camera.Stop();
                publisher.Dispose();
                timingPeer.Dispose();
                controlPeer.Dispose();
                NetMQConfig.Cleanup(false);
            }
        }

        [TestMethod]
        public void OptiC3CameraWithoutPeersStartsAndStops()
        {
            var settings = new DaldemexOptiC3CameraSettings();
            settings.Settings.Host = "127.0.0.1";
            var camera = new DaldemexOptiC3Camera(null, settings, evdaro.Logging.Logging.DefaultLogging);
            int frames = 0, closes = 0;
            camera.FrameCaptured += (s, e) => frames++;
            // Counts the state changes of the camera's control link.
            camera.opti.WebSocket.ConnectionStateChanged += (s, e) => Interlocked.Increment(ref closes);
            camera.Start();
            Thread.Sleep(300);
            Assert.AreEqual(0, frames);
            // The unreachable control link is tried again after a pause, not at once.
            Assert.IsTrue(closes <= 1, closes.ToString());
            Assert.AreNotEqual(evdaro.Communication.enumConnectionState.Connected, camera.opti.Timing.ConnectionState);

            camera.Stop();
            var states = new List<evdaro.Communication.enumConnectionState>();
            // Subscribed after Stop: no Connecting state in the next 2.5 seconds shows that
            // reconnect attempts end with Stop.
            camera.opti.Timing.PortConnectionStateChanged += (s, e) => states.Add(e.ConnectionState);
            Thread.Sleep(2500);
            NetMQConfig.Cleanup(false);
            CollectionAssert.DoesNotContain(states, evdaro.Communication.enumConnectionState.Connecting);
        }
    }
}
