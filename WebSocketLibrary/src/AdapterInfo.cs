using System.Net;
using System.Net.NetworkInformation;

namespace WebSocketLibrary
{
    /// <summary>
    /// A network adapter discovery runs on: its IPv4 address, the interface and its number.
    /// </summary>
    public struct AdapterInfo
    {
        public IPAddress hAdapterIPAddress;
        public NetworkInterface hAdapterNicInterface;
        public int nAdapterID;
    }
}
