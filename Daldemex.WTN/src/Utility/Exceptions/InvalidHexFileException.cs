/*
 * Internal exception with a fixed message; IntelHexFile throws it when a record's checksum does
 * not match.
 */
using System;

namespace Daldemex.WTN.Utility.Exceptions {
    class InvalidHexFileException : System.Exception {
        public InvalidHexFileException()
            : base("Hex file could not be read because it is invalid.") {
        }
    }
}
