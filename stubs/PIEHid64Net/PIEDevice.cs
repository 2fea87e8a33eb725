// Stand-in for the X-keys vendor's HID library (PIEHid64Net): a plain device with no hardware and no
// threads. Pads are registered with it (none by default); a pad hands the input reports fed to it
// to its data handler and keeps what WriteData received.
using System.Collections.Generic;

namespace PIEHid64Net
{
    public interface PIEDataHandler
    {
        void HandlePIEHidData(byte[] data, PIEDevice sourceDevice, int error);
    }

    public interface PIEErrorHandler
    {
        void HandlePIEHidError(PIEDevice sourceDevices, long error);
    }

    public class PIEDevice
    {
        private static readonly List<PIEDevice> registered = new List<PIEDevice>();
        private readonly List<byte[]> writes = new List<byte[]>();
        private PIEDataHandler dataHandler;

        public bool suppressDuplicateReports;
        public bool callNever;

        public long HidUsagePage { get; }
        public long WriteLength { get; }
        public bool IsSetUp { get; private set; }

        public PIEDevice(long hidUsagePage = 12, long writeLength = 36)
        {
            HidUsagePage = hidUsagePage;
            WriteLength = writeLength;
        }

        public static void Register(PIEDevice pad) { lock (registered) registered.Add(pad); }

        public static void ClearRegistered() { lock (registered) registered.Clear(); }

        public static PIEDevice[] EnumeratePIE() { lock (registered) return registered.ToArray(); }

        public int SetupInterface() { IsSetUp = true; return 0; }

        public int SetDataCallback(PIEDataHandler handler) { dataHandler = handler; return 0; }

        public int SetErrorCallback(PIEErrorHandler handler) { return 0; }

        public int WriteData(byte[] data) { lock (writes) writes.Add((byte[])data.Clone()); return 0; }

        public byte[][] Writes() { lock (writes) return writes.ToArray(); }

        public void ClearWrites() { lock (writes) writes.Clear(); }

        public void FeedReport(byte[] report)
        {
            if (dataHandler != null && !callNever)
                dataHandler.HandlePIEHidData(report, this, 0);
        }
    }
}
