/*
 * Event data for debug output: a message, an exception and the TCP server client it concerns.
 */
using System;

namespace evdaro.Communication
{
    public class DebugOccuredEventArgs:EventArgs
    {
        public string Message
        {
            get;
            set;
        }

        public Exception Exception
        {
            get;
            set;
        }

        public evdaro.Communication.Tcp.TcpServerClient TcpServerClient
        {
            get;
            set;
        }
    }
}
