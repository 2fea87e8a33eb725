namespace Daldemex.WTN.Utility {
    /// <summary>
    /// The second checksum that received frames may carry; the code states no parameters of its
    /// own for it, so it is the CRC-CCITT family with the default seed.
    /// </summary>
    public class DaldemexCRC16Calculator : CRC16CalculatorMsp430 {
        public DaldemexCRC16Calculator() : base(0xFFFF, 0x0000) {
        }
    }
}
