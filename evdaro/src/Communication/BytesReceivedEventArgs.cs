/*
 * Event data for received raw bytes, with the TCP server client and the UDP receiver endpoint they
 * came from.
 */
using System;
using System.Net;

namespace evdaro.Communication
{
    public class BytesReceivedEventArgs: EventArgs
    {
        public byte[] Bytes
        {
            get;
            set;
        }

        public evdaro.Communication.Tcp.TcpServerClient TcpServerClient
        {
            get;
            set;
        }

        public IPEndPoint UdpReceiverIpEndpoint
        {
            get;
            set;
        }
    }
}
