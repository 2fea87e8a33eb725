/*
 * Event data for a received object, with the TCP server client or UDP sender endpoint it came
 * from.
 */
using System;
using System.Net;

namespace evdaro.Communication
{
    public class ObjectReceivedEventArgs:EventArgs
    {
        public object Object
        {
            get;
            set;
        }

        public evdaro.Communication.Tcp.TcpServerClient TcpServerClient
        {
            get;
            set;
        }

        public IPEndPoint UdpRemoteSender
        {
            get;
            set;
        }
    }
}
