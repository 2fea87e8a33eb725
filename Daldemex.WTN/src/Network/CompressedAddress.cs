using System;

namespace Daldemex.WTN.Network {

    /// <summary>
    /// A 5-byte network address, kept in wire order (least significant byte first); as text it is
    /// the 40-bit value in 10 hex digits.
    /// </summary>
    [Serializable]
    public class CompressedAddress {
        public const int Size = 5;

        private byte[] _data = new byte[Size];

        public CompressedAddress(byte[] data, int offset) {
            Array.Copy(data, offset, _data, 0, Size);
        }

        public CompressedAddress(string hex) {
            long tmp = Convert.ToInt64(hex, 16);
            for (int i = 0; i < Size; i++) {
                _data[i] = (byte)(tmp & 0xff);
                tmp = tmp >> 8;
            }
        }

        public byte[] GetDataArray() {
            return (byte[])_data.Clone();
        }

        public override string ToString() {
            long value = 0;
            for (int i = Size - 1; i >= 0; i--) {
                value = (value << 8) | _data[i];
            }
            return value.ToString("X10");
        }
    }
}
