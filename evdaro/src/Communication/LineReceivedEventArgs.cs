/*
 * Event data for a received line: the line text, its bytes and the TCP server client it came from.
 */
using System;

namespace evdaro.Communication
{
    public class LineReceivedEventArgs:EventArgs
    {
        public byte[] Bytes
        {
            get;
            set;
        }

        public string Line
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
