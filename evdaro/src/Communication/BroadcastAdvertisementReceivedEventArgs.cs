/*
 * Event data for a received broadcast advertisement: the server information and the sender's host
 * and port.
 */
using System;
using System.Net.Sockets;
using evdaro.Communication.Packets;

namespace evdaro.Communication
{
    public class BroadcastAdvertisementReceivedEventArgs:EventArgs
    {
        public BroadcastServerInformation BroadcastInformation;
        public string RemoteHost;
        public int RemotePort;
    }
}
