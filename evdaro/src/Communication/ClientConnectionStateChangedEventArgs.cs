/*
 * Event data for a client connection change: the new state, the number of connected clients, the
 * TCP server client concerned and the Communication port raising it.
 */
using System;

namespace evdaro.Communication
{
    public class ClientConnectionStateChangedEventArgs : EventArgs
    {
        public enumConnectionState ConnectionState
        {
            get;
            set;
        }

        public int ConnectedClients
        {
            get;
            set;
        }

        public evdaro.Communication.Tcp.TcpServerClient Client
        {
            get;
            set;
        }

        public Communication Port
        {
            get;
            set;
        }
    }
}
