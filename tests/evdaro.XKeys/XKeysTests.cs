/*
 * Tests XKeysManager against pads registered with PIEDevice before Start. The manager opens the
 * configured pads, writes backlight commands to them, and turns fed reports into KeyStateChanged
 * events collected in events. Every test clears the registrations first and then registers its
 * pads, builds the manager, subscribes and starts it, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Settings;
using evdaro.XKeys;
using PIEHid64Net;

namespace IDCam.Tests.XKeys
{
    [TestClass]
    [DoNotParallelize]
    public class XKeysTests
    {
        private readonly List<XKeysKeyEventArgs> events = new List<XKeysKeyEventArgs>();

        [TestInitialize]
        public void Init()
        {
            // A 64-bit process uses the 64-bit HID library only.
            if (IntPtr.Size != 8)
                Assert.Inconclusive("the tests drive the 64-bit HID library");
            // Registrations persist between tests, so they are cleared here.
            PIEDevice.ClearRegistered();
        }

        /// <summary>
        /// The handler is attached only when handled is given. Its result sets IsHandled, which
        /// decides how a pressed key is lit.
        /// </summary>
        private XKeysManager Start(XKeysDeviceSettings[] devices, Func<XKeysKeyEventArgs, bool> handled, params PIEDevice[] pads)
        {
            foreach (PIEDevice pad in pads)
                PIEDevice.Register(pad);
            var manager = new XKeysManager(new XKeysManagerSettings { Devices = devices });
            if (handled != null)
                manager.KeyStateChanged += (s, e) => { lock (events) events.Add(e); e.IsHandled = handled(e); };
            manager.Start();
            return manager;
        }

        /// <summary>
        /// Report bytes 3 and up hold one byte per column, with one bit per row. Report(2, 0x02),
        /// for example, sets byte 4 to 0x02: column 2, row 2.
        /// </summary>
        private static byte[] Report(int column = 0, int rowBits = 0)
        {
            var report = new byte[33];
            if (column > 0)
                report[2 + column] = (byte)rowBits;
            return report;
        }

        private static string Hex(byte[] write) { return BitConverter.ToString(write, 0, 4); }

        [TestMethod]
        public void CountedPadsAreNumberedAndOnlyConfiguredOnesOpened()
        {
            var skipped = new PIEDevice();
            var opened = new PIEDevice();
            // The test expects that only the plain pads are counted. skipped becomes number 1 and
            // opened becomes number 2, so opened is the only pad set up.
            var manager = Start(new[] { new XKeysDeviceSettings { DeviceNumber = 2 } }, null,
                skipped, new PIEDevice(1, 36), new PIEDevice(12, 8), opened);
            Assert.AreEqual(1, manager.Devices.Count);
            Assert.IsTrue(opened.IsSetUp && opened.suppressDuplicateReports && !opened.callNever);
            Assert.IsFalse(skipped.IsSetUp);
            Assert.AreEqual(0, skipped.Writes().Length);

            var expected = new List<string>();
            for (int column = 0; column < 4; column++)
                for (int row = 0; row < 6; row++)
                {
                    // The light index is column*8+row, counted from 0. Each of the 4 columns and 6
                    // rows gets one command at the index and one at the index plus 0x20 (4*8),
                    // each with value 0.
                    int index = column * 8 + row;
                    expected.Add(Hex(new byte[] { 0, 0xB5, (byte)index, 0 }));
                    expected.Add(Hex(new byte[] { 0, 0xB5, (byte)(index + 0x20), 0 }));
                }
            CollectionAssert.AreEqual(expected, opened.Writes().Select(Hex).ToList());
            Assert.IsTrue(opened.Writes().All(w => w.Length == 36));
        }

        [TestMethod]
        public void KeyChangesRaiseEventsAndLightTheKey()
        {
            var pad = new PIEDevice();
            Start(new[] { new XKeysDeviceSettings() }, e => true, pad);
            pad.ClearWrites();

            pad.FeedReport(Report(2, 0x02));
            Assert.AreEqual(1, events.Count);
            Assert.AreEqual(1, events[0].DeviceNumber);
            Assert.AreEqual(2, events[0].Column);
            Assert.AreEqual(2, events[0].Row);
            Assert.IsTrue(events[0].IsDown);
            // Column 2, row 2 is index (2-1)*8+(2-1) = 9, so a handled press writes index 9 with
            // value 1.
            Assert.AreEqual("00-B5-09-01", Hex(pad.Writes().Last()));

            pad.FeedReport(Report(2, 0x02));
            // The same report again raises no event.
            Assert.AreEqual(1, events.Count);

            pad.ClearWrites();
            pad.FeedReport(Report());
            Assert.AreEqual(2, events.Count);
            Assert.IsFalse(events[1].IsDown);
            // A release switches off both the index (9) and the index plus 0x20 (0x29).
            CollectionAssert.AreEqual(new[] { "00-B5-09-00", "00-B5-29-00" }, pad.Writes().Select(Hex).ToArray());

            var wrongSwitch = Report(1, 0x01);
            wrongSwitch[2] = 0x02;
            // With byte 2 set to 0x02, the report raises no event even though a key bit is set.
            pad.FeedReport(wrongSwitch);
            Assert.AreEqual(2, events.Count);
            // A report shorter than the column bytes throws out of FeedReport.
            Assert.ThrowsExactly<IndexOutOfRangeException>(() => pad.FeedReport(new byte[6]));
        }

        [TestMethod]
        public void UnhandledKeysLightRed()
        {
            var small = new PIEDevice();
            var large = new PIEDevice();
            var manager = Start(new[] { new XKeysDeviceSettings(), new XKeysDeviceSettings { DeviceNumber = 2, Columns = 10, Rows = 8 } }, null, small, large);
            small.FeedReport(Report(2, 0x02));
            // An unhandled press lights the offset index, 0x29, with value 1.
            Assert.AreEqual("00-B5-29-01", Hex(small.Writes().Last()));
            large.FeedReport(Report(1, 0x01));
            // The offset equals Columns*8. On the 10-column pad that is 80 (0x50), so column 1,
            // row 1 lights 0x50.
            Assert.AreEqual("00-B5-50-01", Hex(large.Writes().Last()));
        }

        [TestMethod]
        public void AHeldKeyRepeats()
        {
            var pad = new PIEDevice();
            Start(new[] { new XKeysDeviceSettings { KeyPressTimeout = 0.1f } }, e => true, pad);
            pad.FeedReport(Report(1, 0x01));
            Thread.Sleep(350);
            pad.FeedReport(Report());
            int afterUp;
            lock (events)
            {
                // A 350 ms hold with a 0.1 timeout gives at least three down events.
                Assert.IsTrue(events.Count(e => e.IsDown) >= 3, events.Count.ToString());
                afterUp = events.Count;
            }
            Thread.Sleep(200);
            // No more events arrive after the release.
            Assert.AreEqual(afterUp, events.Count);

            // While a key repeats, presses of another key light the pad with whole commands only.
            var busy = new PIEDevice();
            Start(new[] { new XKeysDeviceSettings { DeviceNumber = 2, KeyPressTimeout = 0 } }, e => true, busy);
            byte[] held = Report(1, 0x3F), both = Report(1, 0x3F);
            both[4] = 0x3F;
            busy.FeedReport(held);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 1000)
            {
                busy.FeedReport(both);
                busy.FeedReport(held);
            }
            busy.FeedReport(Report());
            // Every write has command byte 0xB5, a value of 0 or 1 and zeros after that, so no
            // command was written interleaved with another.
            Assert.IsTrue(busy.Writes().All(w => w[1] == 0xB5 && w[3] <= 1 && w.Skip(4).All(b => b == 0)));
        }

        [TestMethod]
        public void SettingsExpandInAGrid()
        {
            // The settings type uses ExpandableConverter, so a property grid can expand its
            // fields.
            Assert.IsInstanceOfType(TypeDescriptor.GetConverter(typeof(XKeysDeviceSettings)), typeof(ExpandableConverter<XKeysDeviceSettings>));
        }
    }
}
