/*
 * Tests the OptiC3 class on its own against the stub timing port and control peer. StartCamera
 * creates both peers before starting the camera on loopback and keeps all three in fields, so
 * Cleanup can stop and dispose them after each test. The tests cover the startup lines and supply
 * status, which impulses become channel events, sync states, clock commands, an auth error, the
 * order of control messages, motor zoom, motion, an alternate timing port and UDP discovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using PelraVik.OptiC3;
using Stubs.Peers;
using WebSocketLibrary;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.OptiC3Camera
{
    [TestClass]
    [DoNotParallelize]
    public class OptiC3Tests
    {
        private CameraTimingPort timingPeer;
        private OptiC3ControlPeer controlPeer;
        private OptiC3 opti;

        private OptiC3 StartCamera(Action<OptiC3Settings> configure = null)
        {
            timingPeer = new CameraTimingPort();
            controlPeer = new OptiC3ControlPeer();
            var settings = new OptiC3Settings { Host = "127.0.0.1" };
            // Lets a test change the settings before the camera is made.
            configure?.Invoke(settings);
            opti = new OptiC3(settings, evdaro.Logging.Logging.DefaultLogging);
            opti.Start();
            return opti;
        }

        private void WaitForStartUp()
        {
            // WTN1 is the last startup line, so its arrival marks startup as done.
            Assert.IsTrue(WaitFor(() => timingPeer.Lines.Contains("WTN1"), 5000));
        }

        [TestCleanup]
        public void Cleanup()
        {
            opti?.Stop();
            timingPeer?.Dispose();
            controlPeer?.Dispose();
        }

        private static List<JObject> Messages(OptiC3ControlPeer peer)
        {
            // The list is copied under a lock on itself, so it is not read while the peer adds to
            // it.
            lock (peer.Received)
                return peer.Received.Select(JObject.Parse).ToList();
        }

        [TestMethod]
        public void TimingLinkStartsUpAndReportsTheSupply()
        {
            var status = new List<TimingInfoEventArgs>();
            StartCamera(s => s.ChannelSettings.Add(new ChannelSettings { Channel = 1, Type = ChannelTypes.Both }));
            opti.Timing.TimingStatusChanged += (s, e) => { lock (status) status.Add(e); };
            // Set before startup, so the first status reports 11.5 V with an alarm. Later, 12.6 V
            // reports no alarm, and an Info line without Power gives 0 with an alarm.
            timingPeer.Voltage = 11.5f;
            WaitForStartUp();
            // These are the exact startup lines, in order.
            CollectionAssert.AreEqual(new[] { "echo#off", "ui", "cm001;b", "v001f00.50", "v001r00.50", "WTN1" }, timingPeer.Lines.ToArray());
            Assert.IsTrue(WaitFor(() => status.Count == 1));
            Assert.AreEqual(11.5f, status[0].Voltage);
            Assert.IsTrue(status[0].HasAlarm);

            timingPeer.PushLine("Info\r\nPower:12.6V");
            timingPeer.PushLine("Info\r\nTemp:30");
            Assert.IsTrue(WaitFor(() => status.Count == 3));
            Assert.AreEqual(12.6f, status[1].Voltage);
            Assert.IsFalse(status[1].HasAlarm);
            Assert.AreEqual(0f, status[2].Voltage);
            Assert.IsTrue(status[2].HasAlarm);
        }

        [TestMethod]
        public void ImpulsesBecomeChannelEvents()
        {
            var channels = new List<ChannelEventArgs>();
            StartCamera();
            opti.Timing.Channel += (s, e) => { lock (channels) channels.Add(e); };
            WaitForStartUp();

            // An impulse marked with a space on channel 1 becomes C1 without Flanke and sets
            // LastImpulseTime.
            timingPeer.PushImpulse(' ', 1, false, "12:34:56.7890");
            Assert.IsTrue(WaitFor(() => channels.Count == 1));
            Assert.AreEqual("C1", channels[0].Channel);
            Assert.IsFalse(channels[0].Flanke);
            Assert.AreEqual(new Time("12:34:56.7890", true).Value, opti.Timing.LastImpulseTime.Value);

            // The b and c impulses on channel 2 raise no event, but the flanke one does; the sleep
            // then shows that nothing else arrives late.
            timingPeer.PushImpulse('b', 2, false, "12:34:57.0000");
            timingPeer.PushImpulse('c', 2, false, "12:34:57.1000");
            timingPeer.PushImpulse(' ', 1, true, "12:34:58.0000");
            Assert.IsTrue(WaitFor(() => channels.Count == 2));
            Assert.IsTrue(channels[1].Flanke);
            Thread.Sleep(100);
            Assert.AreEqual(2, channels.Count);
            Assert.AreEqual(new Time("12:34:58", true).Value, opti.Timing.LastImpulseTime.Value);
        }

        [TestMethod]
        public void SyncStateRepliesSetTheStateAndReportTheFirstSync()
        {
            var syncs = new List<SyncChangedEventArgs>();
            StartCamera();
            opti.Timing.SyncChanged += (s, e) => { lock (syncs) syncs.Add(e); };
            WaitForStartUp();
            // An impulse on channel 0 before SS1 gives the first sync its time; SS2 and an unknown
            // SSx only change SyncState and raise no second event.
            timingPeer.PushImpulse(' ', 0, false, "12:34:56.7890");
            timingPeer.PushLine("SS1");
            Assert.IsTrue(WaitFor(() => opti.Timing.SyncState == SyncStates.SyncedToComputer));
            Assert.AreEqual(1, syncs.Count);
            Assert.AreEqual(new Time("12:34:56.789", true).Value, syncs[0].Time.Value);
            timingPeer.PushLine("SS2");
            Assert.IsTrue(WaitFor(() => opti.Timing.SyncState == SyncStates.SyncedToImpulse));
            timingPeer.PushLine("SSx");
            Assert.IsTrue(WaitFor(() => opti.Timing.SyncState == SyncStates.Unknown));
            Assert.AreEqual(1, syncs.Count);
        }

        [TestMethod]
        public void ClockCommandsCarryTheTime()
        {
            StartCamera();
            WaitForStartUp();
            // The time is sent cut to hundredths: 56.7891 goes out as 56.78, not rounded to 56.79.
            // SyncNow uses sy# and SyncToNextImpulse uses yy#.
            Time t = new Time("12:34:56.7891", true);
            opti.Timing.SyncNow(t);
            opti.Timing.SyncToNextImpulse(t);
            Assert.IsTrue(WaitFor(() => timingPeer.Lines.Contains("sy#12:34:56.78")));
            Assert.IsTrue(timingPeer.Lines.Contains("yy#12:34:56.78"));
        }

        [TestMethod]
        public void AnAuthErrorClosesTheTimingLink()
        {
            StartCamera();
            WaitForStartUp();
            // A line reporting an auth error drops the link to Disconnected.
            timingPeer.PushLine("auth error: not licensed");
            Assert.IsTrue(WaitFor(() => opti.Timing.ConnectionState == enumConnectionState.Disconnected));
        }

        [TestMethod]
        public void ControlLinkPushesTheSettingsInOrder()
        {
            var log = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            // Trace output is captured so the test can check at the end that no WebSocket error
            // was logged.
            System.Diagnostics.Trace.Listeners.Add(listener);
            StartCamera();
            // On connect the camera sends 22 messages with ids 0 to 21 in order; each is named by
            // param1 or, where param1 is missing, by method.
            Assert.IsTrue(WaitFor(() => controlPeer.Received.Count == 22));
            Assert.IsTrue(WaitFor(() => opti.WebSocket.IsConnected));
            List<JObject> sent = Messages(controlPeer);
            CollectionAssert.AreEqual(Enumerable.Range(0, 22).ToArray(), sent.Select(m => (int)m["id"]).ToArray());
            CollectionAssert.AreEqual(new[] { "OUTPUTFORMAT", "ROTATION", "GAIN", "GAIN", "IMAGEQUALITY", "IMAGESHARPENING", "BINNING",
                "FLICKERREDUCTION", "LINERATEDOUBLING", "NOISEREDUCTION", "AUTOEXP", "FIXBRIGHTNESS", "AUTOEXPOSUREMODE", "AUTOIRIS",
                "LINEOFFSET", "PREVIEWINTERVAL", "PREVIEWUSER", "ALGECHANNEL", "FIXMODE", "MOTIONON", "MOTIONOFF", "MOTIONTHRESHOLD" },
                sent.Select(m => (string)m["param1"] ?? (string)m["method"]).ToArray());

            opti.SetPreviewInterval(250);
            long requested = opti.RequestFrames(new Time("10:00:00", true), new DateTime(2024, 5, 1), new Time("1", true));
            // 1714557599000000 is 10:00:00 on the given day, in microseconds since 1970 as
            // TenOClock in the camera test counts it, less 1000000, which is one second. The same
            // value goes out as param2 of the next message.
            Assert.AreEqual(1714557599000000, requested);
            Assert.IsTrue(WaitFor(() => controlPeer.Received.Count == 24));
            sent = Messages(controlPeer);
            Assert.AreEqual("250", (string)sent[22]["param2"]);
            Assert.AreEqual("PREVIEWINTERVAL", (string)sent[22]["param1"]);
            Assert.AreEqual(1714557599000000, (long)sent[23]["param2"]);

            // Stop closes the link at once and sends one RESETUSERSET; 300 ms later no more
            // messages have come. Setting opti to null keeps Cleanup from stopping it again.
            opti.Stop();
            Assert.IsFalse(opti.WebSocket.IsConnected);
            Assert.IsTrue(WaitFor(() => controlPeer.Received.Count == 25));
            Assert.AreEqual("RESETUSERSET", (string)Messages(controlPeer)[24]["method"]);
            Thread.Sleep(300);
            Assert.AreEqual(25, controlPeer.Received.Count);
            opti = null;

            // The camera's answers, plain results among them, are taken without an error.
            System.Diagnostics.Trace.Listeners.Remove(listener);
            StringAssert.DoesNotMatch(log.ToString(), new System.Text.RegularExpressions.Regex("WebSocket error"));
        }

        [TestMethod]
        public void AHeldMotorRampsAndStopsOnce()
        {
            StartCamera();
            Assert.IsTrue(WaitFor(() => controlPeer.Received.Count == 22));
            // Twelve zoom calls 200 ms apart hold the motor. The MOTORZOOM values start at 30,
            // reach 50 while held, and end with a single 0 once the calls stop.
            for (int i = 0; i < 12; i++)
            {
                opti.WebSocket.SetZoom(true);
                Thread.Sleep(200);
            }
            Thread.Sleep(1000);
            var zoom = Messages(controlPeer).Where(m => (string)m["param1"] == "MOTORZOOM").Select(m => (int)m["param2"]).ToArray();
            Assert.AreEqual(30, zoom[0]);
            Assert.IsTrue(zoom.Contains(50), string.Join(",", zoom));
            Assert.AreEqual(1, zoom.Count(v => v == 0));
            Assert.AreEqual(0, zoom.Last());
        }

        [TestMethod]
        public void MotionEventsReachTheCamera()
        {
            var motions = new List<MotionDetectionChangedEventArgs>();
            StartCamera();
            opti.MotionDetectionChanged += (s, e) => { lock (motions) motions.Add(e); };
            Assert.IsTrue(WaitFor(() => controlPeer.Received.Count == 22));
            // Motion on and motion off, pushed by the control peer, arrive as two events.
            controlPeer.PushMotion(true, "12:00:00.0000");
            controlPeer.PushMotion(false, "12:00:01.0000");
            Assert.IsTrue(WaitFor(() => motions.Count == 2));
            Assert.IsTrue(motions[0].IsMotionDetected);
            Assert.AreEqual(new Time("12:00:00", true).Value, motions[0].Time.Value);
            Assert.IsFalse(motions[1].IsMotionDetected);
        }

        [TestMethod]
        public void AnEnabledAlternatePortReplacesTheCameraPort()
        {
            int port = FreePort();
            var lines = new List<string>();
            var alternate = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpServer(port, false));
            alternate.LineReceived += (s, e) => { lock (lines) lines.Add(e.Line); };
            alternate.Connect();
            try
            {
                // With the WebSocket off and the alternate port on, the startup lines go to the
                // local server instead of the camera's timing port.
                var settings = new OptiC3Settings { Host = "127.0.0.1", AllowWebSocketCommunication = false };
                settings.AlternateTimingPort.Enabled = true;
                settings.AlternateTimingPort.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.AlternateTimingPort.TcpClientSettings.RemoteHost = "127.0.0.1";
                settings.AlternateTimingPort.TcpClientSettings.RemotePort = port;
                opti = new OptiC3(settings, evdaro.Logging.Logging.DefaultLogging);
                opti.Start();
                // The camera's commands end in CR NUL; this port splits at CR, so the NUL leads the next line.
                Assert.IsTrue(WaitFor(() => lines.Contains("\0WTN1"), 5000));
            }
            finally
            {
                alternate.Disconnect();
            }
        }

        [TestMethod]
        public void DiscoveredCamerasAreReported()
        {
            var discovery = new UdpDiscovery();
            var found = new List<CameraDiscoveredEventArgs>();
            discovery.CameraDiscovered += (s, e) => { lock (found) found.Add(e); };
            using (var responder = new GvcpDiscoveryResponder())
            using (var client = new UDPBroadcastClient(new AdapterInfo { hAdapterIPAddress = IPAddress.Loopback }))
            {
                client.RegisterTheIUDPBroadastClient2Owner(new UdpDiscoveryClient(discovery));
                client.CreateTheUdpSocket();
                client.BindTheNICAdapterToEndpoint(IPAddress.Loopback, Def.c_DefNICBroadcastPort);
                client.BeginReceiveUdpPacketFrom();
                client.SendTheBroadcastPackage(0);
                client.SendTheBroadcastPackage(1);
                Assert.IsTrue(WaitFor(() => found.Count == 2));
            }
            CollectionAssert.AreEqual(new[] { "127.0.0.1" }, discovery.Addresses);
        }

    }
}
