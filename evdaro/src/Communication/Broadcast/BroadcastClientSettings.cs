/*
 * Adds to the TCP client settings the UDP port on which broadcast advertisements are received, by
 * default 10001. It places that port ahead of both the long and the short text form of the
 * inherited settings.
 */
using evdaro.Communication.Tcp;

namespace evdaro.Communication.Broadcast
{
    /// <summary>
    /// Represents the settings for a broadcast-client-endpoint.
    /// </summary>
    public class BroadcastClientSettings : TcpClientSettings
    {
        #region BroadcastUdpPort

        private int broadcastUdpPort = 10001;
        public int BroadcastUdpPort { get { return broadcastUdpPort; } set { broadcastUdpPort = value; } }
        #endregion

        #region ToString
        public override string ToString()
        {
            return "Broadcast-Port " + broadcastUdpPort + ", " + base.ToString();
        }

        public override string ToShortString()
        {
            return "Broadcast-Port " + broadcastUdpPort + ", " + base.ToShortString();
        }
        #endregion
    }
}
