/*
 * Computes a 16-bit CRC over a byte range one bit at a time, feeding each byte into the register's
 * top bits. CalcCRC16 starts from _initialValue and XORs _finalXORValue at the end. CFDefault
 * seeds 0xFFFF with no final XOR.
 */
using System;

namespace Daldemex.WTN.Utility {
    /// <summary>
    /// CRC-CCITT as the MSP430 CRC16 module computes it: polynomial 0x1021, most significant bit
    /// first, no reflection.
    /// </summary>
    public class CRC16CalculatorMsp430 : CRC16Calculator {
        public static readonly CRC16CalculatorMsp430 CFDefault = new CRC16CalculatorMsp430(0xFFFF, 0x0000);

        public CRC16CalculatorMsp430(UInt16 initialValue, UInt16 finalXORValue)
            : base(initialValue, finalXORValue) {
        }

        public override ushort CalcCRC16(byte[] buf, int startOffset, int stopOffset) {
            ushort crc = _initialValue;
            // stopOffset is exclusive: start 2 and stop 6 cover bytes 2 to 5. Equal offsets return
            // the seed XOR the final value.
            for (int i = startOffset; i < stopOffset; i++) {
                crc ^= (ushort)(buf[i] << 8);
                for (int bit = 0; bit < 8; bit++) {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return (ushort)(crc ^ _finalXORValue);
        }
    }
}
