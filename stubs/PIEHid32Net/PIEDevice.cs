// Stand-in for the X-keys vendor's HID library (PIEHid32Net), which a 32-bit process uses: a plain
// device with no hardware; it lists no pads.
namespace PIEHid32Net
{
    public interface PIEDataHandler
    {
        void HandlePIEHidData(byte[] data, PIEDevice sourceDevice, int error);
    }

    public interface PIEErrorHandler
    {
        void HandlePIEHidError(PIEDevice sourceDevices, int error);
    }

    public class PIEDevice
    {
        public bool suppressDuplicateReports;
        public bool callNever;

        public int HidUsagePage { get; }
        public int WriteLength { get; }

        public static PIEDevice[] EnumeratePIE() { return new PIEDevice[0]; }

        public int SetupInterface() { return 0; }

        public int SetDataCallback(PIEDataHandler handler) { return 0; }

        public int SetErrorCallback(PIEErrorHandler handler) { return 0; }

        public int WriteData(byte[] data) { return 0; }
    }
}
