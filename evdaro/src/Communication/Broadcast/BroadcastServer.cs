/*
 * Runs a TCP server that also announces itself: while connected, a repeating timer sends the
 * configured description and local port as a BroadcastServerInformation packet through a separate
 * UDP Communication, with Connect starting these in order and Disconnect undoing them in reverse.
 */
using System.ComponentModel;
using System.Timers;

using evdaro.Communication.Packets;
using evdaro.Communication.Tcp;

namespace evdaro.Communication.Broadcast
{
    class BroadcastServer : TcpServer
    {
        public Communication Communication;
        private Timer t;

        public BroadcastServer(ISynchronizeInvoke AInvoker, evdaro.Communication.CommunicationSettings ASettings)
            : base(AInvoker, ASettings, null)
        {
            Communication = new Communication(CommunicationSettings.CreateUdpSender(
                ASettings.BroadcastServerSettings.BroadcastUdpHost,
                ASettings.BroadcastServerSettings.BroadcastUdpPort,
                ASettings.BroadcastServerSettings.BroadcastOnAllPortsSeperately,
                true));

            // Overwrites LocalPort on the caller's TcpServerSettings with the broadcast LocalPort,
            // after ASettings has already been handed to the base constructor.
            ASettings.TcpServerSettings.LocalPort = ASettings.BroadcastServerSettings.LocalPort;
        }

        public override void Connect()
        {
            base.Connect();

            this.Communication.Connect();

            if (this.t == null)
            {
                // The timer interval is in milliseconds, so the default 5 seconds becomes 5000;
                // the null check keeps a repeated Connect from adding a second timer.
                this.t = new Timer(settings.BroadcastServerSettings.BroadcastUdpIntervalSeconds * 1000);
                this.t.Elapsed += T_Elapsed;
                this.t.AutoReset = true;

                this.t.Start();
            }
        }

        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Communication.Send(new BroadcastServerInformation(settings.BroadcastServerSettings.Description, settings.BroadcastServerSettings.LocalPort));
        }

        public override void Disconnect()
        {
            this.Communication.Disconnect();

            if (this.t != null)
            {
                this.t.Stop();
                this.t.Elapsed -= T_Elapsed;
                // Clearing the field lets the next Connect build a fresh timer.
                this.t = null;
            }

            base.Disconnect();
        }
    }
}
