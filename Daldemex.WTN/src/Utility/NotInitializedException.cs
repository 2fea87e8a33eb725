/*
 * Exception with no message; Log.Logger throws it when no inner log4net logger exists.
 */
using System;

namespace Daldemex.WTN.Utility {
    public class NotInitializedException : Exception {

        public NotInitializedException() : base() {
        }
    }
}
