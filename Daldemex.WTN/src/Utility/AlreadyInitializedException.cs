/*
 * Exception with no message; Log.InitDefaultLog throws it once the default log already exists.
 */
using System;

namespace Daldemex.WTN.Utility {
    public class AlreadyInitializedException : Exception {
        public AlreadyInitializedException() : base() {
        }
    }
}
