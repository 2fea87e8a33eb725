/*
 * Event data for a sent line: its text and the TCP server client it went to.
 */
using System;

namespace evdaro.Communication
{
    public class LineSentEventArgs:EventArgs
    {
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
