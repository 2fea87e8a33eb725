/*
 * Holds the broadcast server's configuration: the TCP listening port inherited from
 * TcpServerSettings, plus the description, UDP target host and port, and interval used for the
 * periodic announcement. The constructor replaces the inherited LocalPort with 10002, while field
 * initializers supply the UDP defaults.
 */
using evdaro.Communication.Tcp;

namespace evdaro.Communication.Broadcast
{
    public class BroadcastServerSettings : TcpServerSettings
    {
        #region Properties

        /// <summary>
        /// Beschreibung des Servers.
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Hostname des Broadcast-Servers.
        /// </summary>
        public string BroadcastUdpHost
        {
            get { return this.broadcastUdpHost; }
            set { this.broadcastUdpHost = value; }
        }

        /// <summary>
        /// Port des Broadcast-Servers.
        /// </summary>
        public int BroadcastUdpPort
        {
            get { return this.broadcastUdpPort; }
            set { this.broadcastUdpPort = value; }
        }

        /// <summary>
        /// Interval des Broadcast-Servers in Sekunden.
        /// </summary>
        public int BroadcastUdpIntervalSeconds
        {
            get { return this.broadcastUdpIntervalSeconds; }
            set { this.broadcastUdpIntervalSeconds = value; }
        }

        /// <summary>
        /// Sends each announcement to the broadcast address of every network interface instead of
        /// BroadcastUdpHost.
        /// </summary>
        public bool BroadcastOnAllPortsSeperately { get; set; } = true;

        #endregion

        private string description = "";
        private string broadcastUdpHost = "255.255.255.255";
        private int broadcastUdpPort = 10001;
        /// <summary>
        /// Seconds, not milliseconds; BroadcastServer multiplies this by 1000 when it creates its
        /// timer.
        /// </summary>
        private int broadcastUdpIntervalSeconds = 5;

        public BroadcastServerSettings()
        {
            this.LocalPort = 10002;
        }

        public override string ToString()
        {
            return "Port " + this.LocalPort + ", Brodcast-Host " + this.broadcastUdpHost + ", Brodcast-Port " + this.broadcastUdpPort + ", Brodcast-Interval " + this.broadcastUdpIntervalSeconds + "s)";
        }

        public override string ToShortString()
        {
            return LocalPort + ", " + this.broadcastUdpHost + ":" + this.broadcastUdpPort;
        }
    }
}
