/*
 * Tests the program's parts that need no window: routing timing impulses by channel, the XML round
 * trip of timing settings and the device flag of MultipleTiming, an impulse line from a local TCP
 * server reaching the record event, the supported-camera CSV list, the localization Strings, and
 * an X-keys mapping sent through the camera manager's synchronizer. DoNotParallelize keeps the
 * tests from running at once, as the X-keys test resets PIEDevice's static registry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Communication.Timing;
using evdaro.XKeys;
using IDCam.Library;
using PIEHid64Net;

namespace IDCam.Tests.Program
{
    [TestClass]
    [DoNotParallelize]
    public class IDCamTests
    {
        [TestMethod]
        public void TimingRoutesImpulsesByChannel()
        {
            var timing = new IDCam.Timing(null, new IDCamTimingSettings { RecordChannel = "C1" }, null);
            var records = new List<ChannelEventArgs>();
            timing.RecordImpulseReceived += (s, e) => records.Add(e);
            var impulse = new ChannelEventArgs { Channel = "C1" };
            timing.TimingEvents_Channel(null, impulse);
            // A different channel, a null channel and an empty one are each dropped, so only the
            // C1 impulse is recorded, and it is the same instance that was passed in.
            foreach (string channel in new[] { "C2", null, "" })
                timing.TimingEvents_Channel(null, new ChannelEventArgs { Channel = channel });
            Assert.AreEqual(1, records.Count);
            Assert.AreSame(impulse, records[0]);
        }

        [TestMethod]
        public void TimingSettingsSurviveXmlAndNameTheirDevices()
        {
            var settings = new IDCamTimingSettings { UseTimyFlanke = true, RecordChannel = "C1", EvaluationMarkerChannel = "C2" };
            settings.TimingDevices.Add(new TimingSettings { Device = Devices.OptiC3 });
            settings.TimingDevices.Add(new TimingSettings { Device = Devices.Device3 });
            var serializer = new XmlSerializer(typeof(IDCamTimingSettings));
            var text = new StringWriter();
            serializer.Serialize(text, settings);
            var loaded = (IDCamTimingSettings)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.IsTrue(loaded.UseTimyFlanke);
            Assert.AreEqual("C2", loaded.EvaluationMarkerChannel);
            CollectionAssert.AreEqual(new[] { Devices.OptiC3, Devices.Device3 }, loaded.TimingDevices.Select(d => d.Device).ToArray());
            // LineEndDelimiter is never set here, yet its default of 13, 0 survives the round
            // trip.
            CollectionAssert.AreEqual(new[] { 13, 0 }, loaded.TimingDevices[0].LineEndDelimiter);

            // The flag is true for no devices and for the OptiC3 device alone, and false once
            // Device3 joins.
            Assert.IsTrue(new MultipleTiming(null, new TimingSettings[0]).AllArePelraVikDevice);
            Assert.IsTrue(new MultipleTiming(null, loaded.TimingDevices.Take(1)).AllArePelraVikDevice);
            Assert.IsFalse(new MultipleTiming(null, loaded.TimingDevices).AllArePelraVikDevice);
        }

        [TestMethod]
        public void TimingDevicesImpulsesReachTheProgram()
        {
            // A TCP server on a free local port plays the timing device that the program connects
            // to.
            int port = TestUtil.FreePort();
            var device = new evdaro.Communication.Communication(evdaro.Communication.CommunicationSettings.CreateTcpServer(port, false));
            device.Connect();
            var settings = new IDCamTimingSettings { RecordChannel = "C1" };
            var timingSettings = new TimingSettings { Layer = evdaro.Communication.CommunicationSettings.enumLayer.TcpClient };
            timingSettings.TcpClientSettings.RemoteHost = "127.0.0.1";
            timingSettings.TcpClientSettings.RemotePort = port;
            settings.TimingDevices.Add(timingSettings);
            var timing = new IDCam.Timing(null, settings, null);
            var records = new List<ChannelEventArgs>();
            timing.RecordImpulseReceived += (s, e) => { lock (records) records.Add(e); };
            try
            {
                timing.Connect();
                // A line sent before the program's connection is accepted would reach no client,
                // hence the wait.
                Assert.IsTrue(TestUtil.WaitFor(() => device.ConnectedClients.Count == 1));
                device.SendPlain(" 0001 C1  12:34:56.7890 00\r");
                Assert.IsTrue(TestUtil.WaitFor(() => records.Count == 1));
                Assert.AreEqual(new evdaro.Competition.Time("12:34:56.789", true).Value, records[0].Time.Value);
            }
            finally
            {
                timing.Disconnect();
                device.Disconnect();
            }
        }

        [TestMethod]
        public void SupportedCameraListsComeFromCsv()
        {
            string file = Path.GetTempFileName();
            // The text holds a blank line, a leading space and a trailing empty field; the
            // assertions show the blank line skipped, DEF trimmed and the empty field ignored.
            File.WriteAllText(file, "ABC;1.0\r\n\r\n DEF;2.0; \r\n");
            List<SerialNumberAndVersion> rows = SerialNumberAndVersion.FromCsv(file);
            // The file is deleted before the last call, which therefore reads a missing file and
            // must return an empty list.
            File.Delete(file);
            CollectionAssert.AreEqual(new[] { "ABC", "DEF" }, rows.Select(r => r.SerialNumber).ToArray());
            Assert.AreEqual("2.0", rows[1].FirmwareVersion);
            // Lookup ignores case, so abc matches ABC; empty and null serial numbers are not
            // supported.
            Assert.IsTrue(SerialNumberAndVersion.IsFirmwareSupported("abc", rows));
            Assert.IsFalse(SerialNumberAndVersion.IsFirmwareSupported("", rows));
            Assert.IsFalse(SerialNumberAndVersion.IsFirmwareSupported(null, rows));
            Assert.AreEqual(0, SerialNumberAndVersion.FromCsv(file).Count);
        }

        [TestMethod]
        public void EveryHiddenTextGivesItsKey()
        {
            // Each public static string must be digits only or its own property name, so a text
            // without a value reads as its key, as Note does below.
            foreach (PropertyInfo text in typeof(IDCam.Library.Localization.Strings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                StringAssert.Matches((string)text.GetValue(null), new System.Text.RegularExpressions.Regex("^([0-9]+|" + text.Name + ")$"), text.Name);
            Assert.AreEqual("Note", IDCam.Library.Localization.Strings.Note);
        }

        /// <summary>Counts the calls it is asked to run on its thread; runs none.</summary>
        private class RecordingInvoke : ISynchronizeInvoke
        {
            public int Invokes;
            /// <summary>
            /// Always true, so the code under test must go through Invoke, which only counts and
            /// never runs the delegate; the async pair throws if it is used.
            /// </summary>
            public bool InvokeRequired => true;
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
            public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
            public object Invoke(Delegate method, object[] args) { Invokes++; return null; }
        }

        [TestMethod]
        public void AMappedXKeyRunsItsCommandOncePerPressOnTheManagersThread()
        {
            // PIEHid64Net is a 64-bit library, so a 32-bit run is marked inconclusive rather than
            // failed.
            if (IntPtr.Size != 8)
                Assert.Inconclusive("the tests drive the 64-bit HID library");
            PIEDevice.ClearRegistered();
            var pad = new PIEDevice();
            PIEDevice.Register(pad);
            // The manager's constructor needs a WPF window; its keyboard path needs only the thread.
            var cm = (CameraManager)FormatterServices.GetUninitializedObject(typeof(CameraManager));
            var sync = new RecordingInvoke();
            // Only the synchronizer field is set; if that field were renamed, GetField would
            // return null and SetValue would throw.
            typeof(CameraManager).GetField("synchronizer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cm, sync);
            // Building the implementation alone wires device 1, column 1, row 1 of the pad to
            // ToggleAutomaticShowLastRecording; the object itself is not kept.
            new XKeysImplementation(cm, new XKeysSettings
            {
                XKeys = new XKeysManagerSettings { Devices = new[] { new XKeysDeviceSettings() } },
                KeyMappings = new[] { new XKeysKeyMapping { DeviceNumber = 1, Column = 1, Row = 1, Meaning = CameraManager.KeyboardMeanings.ToggleAutomaticShowLastRecording } }
            });
            pad.ClearWrites();

            // A report with byte 3 set to 0x01 brings exactly one Invoke, so it counts as a press
            // of the mapped key.
            var report = new byte[33];
            report[3] = 0x01;
            pad.FeedReport(report);
            Assert.AreEqual(1, sync.Invokes);
            Assert.AreEqual("00-B5-00-01", BitConverter.ToString(pad.Writes().Last(), 0, 4));
            // An all-zero report adds no Invoke, so the command runs on the press and not on the
            // release.
            pad.FeedReport(new byte[33]);
            Assert.AreEqual(1, sync.Invokes);

            // A report with 0x02 in byte 3 runs nothing, yet the pad still gets a write, starting
            // 00-B5-21-01.
            report[3] = 0x02;
            pad.FeedReport(report);
            Assert.AreEqual(1, sync.Invokes);
            Assert.AreEqual("00-B5-21-01", BitConverter.ToString(pad.Writes().Last(), 0, 4));
        }
    }
}
