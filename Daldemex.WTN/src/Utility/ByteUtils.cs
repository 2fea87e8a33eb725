/*
 * Static helpers that turn bytes into text. ToAsciiString maps each byte to one char, ToString
 * joins decimal values, and CharToHex gives the two hex digit bytes of a char. IntelHexWriter
 * feeds CharToHex's result into ToAsciiString to write every record byte as hex text.
 */
using System;
using System.Linq;
using System.Text;

namespace Daldemex.WTN.Utility {
    public static class ByteUtils {
        /* 
         * Konvertiert den Inhalt des byte-Arrays in einen ASCII-String.
         */
        public static string ToAsciiString(byte[] data) {
            // Each byte becomes the char with the same code, so bytes above 0x7F turn into Latin-1
            // characters rather than ASCII.
            StringBuilder builder = new StringBuilder();
            foreach (byte b in data) {
                // Übersetzung nach ASCII
                builder.Append((char)b);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Decimal values are joined with no separator, so {1, 23} and {12, 3} both give "123".
        /// </summary>
        public static string ToString(byte[] data) {
            StringBuilder builder = new StringBuilder();

            foreach (byte b in data) {
                builder.Append(b);
            }
            return builder.ToString();
        }

        public static byte[] CharToHex(char c) {
            byte[] digits = { (byte)'0', (byte)'1', (byte)'2', (byte)'3',
                              (byte)'4', (byte)'5', (byte)'6', (byte)'7',
                              (byte)'8', (byte)'9', (byte)'A', (byte)'B',
                              (byte)'C', (byte)'D', (byte)'E', (byte)'F' };

            // Only the low 8 bits of the char are used, high nibble first: 0x3C yields the bytes
            // of '3' and 'C'.
            byte[] b = { digits[(c >> 4) & 0x0F], digits[c & 0x0F] };

            return b;
        }
    }
}
