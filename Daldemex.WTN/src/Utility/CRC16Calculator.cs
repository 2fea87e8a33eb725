/*
 * Abstract base for 16-bit CRC calculators. Subclasses implement the ranged CalcCRC16. The two
 * shorter overloads forward to it with the end set to buf.Length, and the second also starts at 0.
 * The initial and final XOR values are only stored here, for subclasses to apply.
 */
using System;

namespace Daldemex.WTN.Utility {
    public abstract class CRC16Calculator {
        protected ushort _initialValue;
        protected ushort _finalXORValue;

        public CRC16Calculator(UInt16 initialValue, UInt16 finalXORValue) {
            this._initialValue = initialValue;
            this._finalXORValue = finalXORValue;
        }

        /// <summary>
        /// Berechnet den CRC
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="startOffset"></param>
        /// <param name="stopOffset">(exklusive)</param>
        /// <returns></returns>
        public abstract ushort CalcCRC16(byte[] buf, int startOffset, int stopOffset);


        /// <summary>
        /// EEPROMGenerator uses offset 2 to leave out the two CRC bytes at the front of its blocks.
        /// </summary>
        public virtual ushort CalcCRC16(byte[] buf, int startOffset) {
            return CalcCRC16(buf, startOffset, buf.Length);
        }

        public virtual ushort CalcCRC16(byte[] buf) {
            return CalcCRC16(buf, 0, buf.Length);
        }
    }
}
