/*
 * Unit tests for the competition Time value, the Clock, XML settings files, event raising through
 * a synchronization object and property description lookup. Times are built by At in
 * ten-thousandths of a second. The settings test takes one temp file through missing, saved,
 * binary-serialized and corrupt states in turn, and reads the static ExceptionOnLoadFromFile after
 * each load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Settings;

namespace IDCam.Tests.Base
{
    /// <summary>
    /// Marked Serializable so that the BinaryFormatter round trip in XmlSettingsSaveAndLoad can
    /// run.
    /// </summary>
    [Serializable]
    public class SampleSettings : XMLSettings
    {
        public string Name { get; set; }
        public Time Start { get; set; }
    }

    [TestClass]
    public class BaseTests
    {
        /// <summary>
        /// Counts ten-thousandths of a second: At(12, 34, 56, 7891) is
        /// ((12*60+34)*60+56)*10000+7891 = 452967891.
        /// </summary>
        private static Time At(int h, int m, int s, int f) { return new Time(((h * 60 + m) * 60 + s) * 10000 + f, Precision.TenThousandth); }

        [TestMethod]
        public void TimeTextsRoundTrip()
        {
            foreach (Time t in new[] { At(0, 0, 0, 0), At(12, 34, 56, 7891), At(23, 59, 59, 9999) })
                Assert.AreEqual(t.Value, new Time(t.ToFileString().Replace("-", ":"), true).Value);
            Assert.AreEqual("12-34-56.7891", At(12, 34, 56, 7891).ToFileString());
            Assert.AreEqual(At(12, 0, 0, 1234).Value, new Time("12:00:00.1234", true).Value);
            // Without hours, 1:02.3 is 62.3 seconds, which is 623000; below, 2.35 seconds gives
            // 23500.
            Assert.AreEqual(623000, new Time("1:02.3", true).Value);
            Assert.AreEqual(23500, new Time("2.35", true).Value);
            DateTime now = DateTime.Now;
            // DateTime.ToString has no fraction of a second, so only whole seconds are compared.
            Assert.AreEqual((int)now.TimeOfDay.TotalSeconds, new Time(now.ToString(), true).Seconds);
            Assert.AreEqual(0, new Time("garbage", true).Value);
        }

        [TestMethod]
        public void TimeFormats()
        {
            // 4500 ten-thousandths shown at tenths gives .4, so extra digits are cut, not rounded.
            // With true the hour has two digits; at 44, false leaves out a zero hour.
            Assert.AreEqual("09:05:03.4", At(9, 5, 3, 4500).ToString(Precision.Tenth, true));
            Assert.AreEqual("1:02.30", new Time(623000, Precision.TenThousandth).ToString(Precision.Hundredth, false));
            Assert.AreEqual("2:00:00.0", At(2, 0, 0, 0).ToString(Precision.Tenth));
            // Differences carry a sign for both negative and positive values and are cut at
            // hundredths: 12345 gives +1.23.
            Assert.AreEqual("-0.45", new Time(-4500, Precision.TenThousandth).ToDifferenceString(Precision.Hundredth));
            Assert.AreEqual("+1.23", new Time(12345, Precision.TenThousandth).ToDifferenceString(Precision.Hundredth));
            Assert.AreEqual(5000, Time.FromSeconds(0.5f).Value);
            Assert.AreEqual(4000, new Time(40, Precision.Hundredth).Value);
        }

        [TestMethod]
        public void TimeArithmeticAndComparison()
        {
            Time a = At(12, 0, 0, 400), b = At(12, 0, 0, 0);
            Assert.AreEqual(40, (a - b).TotalMilliseconds);
            Assert.AreEqual(a.Value, (b + new Time(400, Precision.TenThousandth)).Value);
            Assert.AreEqual(a.Value, b.Add(new Time(400, Precision.TenThousandth)).Value);
            Assert.AreEqual(-400, b.Subtract(a).Value);
            // Subtracting at Hundredth precision truncates the result, so 12345 becomes 12300.
            Assert.AreEqual(12300, new Time(12345, Precision.TenThousandth).Subtract(Time.Zero, Precision.Hundredth).Value);
            Assert.IsTrue(a > b && b < a && a >= b && b <= a);
            Assert.AreEqual(TimeSpan.FromMilliseconds(40), (a - b).ToTimeSpan());
            Assert.AreEqual(4000, Time.FromTimeSpan(TimeSpan.FromMilliseconds(400)).Value);
        }

        [TestMethod]
        public void ClockFollowsTheTimeItWasSetTo()
        {
            Clock.Set(At(10, 0, 0, 0));
            // The clock runs on from the set time, so the reading need only be within 500
            // ten-thousandths, which is 50 ms.
            Assert.IsTrue(Math.Abs(Clock.CurrentTime.Value - At(10, 0, 0, 0).Value) < 500);
        }

        [TestMethod]
        public void XmlSettingsSaveAndLoad()
        {
            // GetTempFileName creates the file, so it is deleted here to make the first load meet
            // a missing file.
            string path = Path.GetTempFileName();
            File.Delete(path);
            var missing = XMLSettings.LoadFromFile<SampleSettings>(path);
            Assert.AreEqual(path, missing.SettingsFilename);
            Assert.IsNull(XMLSettings.ExceptionOnLoadFromFile);

            missing.Name = "finish";
            missing.Start = At(1, 2, 3, 4);
            missing.Save();
            var loaded = XMLSettings.LoadFromFile<SampleSettings>(path);
            Assert.AreEqual("finish", loaded.Name);
            Assert.AreEqual(missing.Start.Value, loaded.Start.Value);

            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, loaded);
            stream.Position = 0;
            Assert.AreEqual(loaded.Start.Value, ((SampleSettings)new BinaryFormatter().Deserialize(stream)).Start.Value);

            File.WriteAllText(path, "<broken");
            // Unreadable XML still yields an object bound to the path, but with
            // ExceptionOnLoadFromFile set.
            var broken = XMLSettings.LoadFromFile<SampleSettings>(path);
            Assert.IsNotNull(XMLSettings.ExceptionOnLoadFromFile);
            Assert.AreEqual(path, broken.SettingsFilename);
            File.Delete(path);
        }

        /// <summary>
        /// Counts Invoke calls and runs the delegate on the calling thread. BeginInvoke and
        /// EndInvoke throw, so an asynchronous raise would fail the test.
        /// </summary>
        private class RecordingInvoke : ISynchronizeInvoke
        {
            public bool InvokeRequired { get; set; }
            public int Invokes;
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
            public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
            public object Invoke(Delegate method, object[] args) { Invokes++; return method.DynamicInvoke(args); }
        }

        [TestMethod]
        public void EventsMarshalThroughTheSynchronizationObject()
        {
            var sync = new RecordingInvoke { InvokeRequired = true };
            var seen = new List<object>();
            EventHandler<EventArgs> handler = (s, e) => seen.Add(s);
            Events.OnEvent(handler, "a", EventArgs.Empty, sync);
            Assert.AreEqual(1, sync.Invokes);
            sync.InvokeRequired = false;
            // Once InvokeRequired is false, or with no synchronization object, the handler runs
            // directly and Invokes stays at 1.
            Events.OnEvent(handler, "b", EventArgs.Empty, sync);
            Events.OnEvent(handler, "c", EventArgs.Empty);
            Assert.AreEqual(1, sync.Invokes);
            // A null handler is skipped, so d is never added; the generic handler receives the
            // data argument rather than the sender.
            Events.OnEvent((EventHandler<EventArgs>)null, "d", EventArgs.Empty, sync);
            Events.OnEvent((Events.GenericEventHandler)((s, d) => seen.Add(d)), "e", "data");
            CollectionAssert.AreEqual(new object[] { "a", "b", "c", "data" }, seen);
        }

        [TestMethod]
        public void LocalizationLooksUpKeys()
        {
            var description = TypeDescriptor.GetProperties(typeof(evdaro.Communication.Serial.SerialSettings))["UseHardwareHandshakeWhenNone"].Description;
            // The test expects the description to be the property name followed by Description.
            Assert.AreEqual("UseHardwareHandshakeWhenNoneDescription", description);
        }

    }
}
