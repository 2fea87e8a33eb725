// Stand-in for a peer program that answers a port check: a serialized TCP server port on
// 127.0.0.1 that sends one SystemInformation for each RequestSystemInformation it receives.
using System;
using evdaro.Communication;
using evdaro.Communication.Packets;

namespace Stubs.Peers
{
    public class SystemInformationPeer : IDisposable
    {
        public Communication Port { get; }

        public SystemInformationPeer(int localPort)
        {
            Port = new Communication(CommunicationSettings.CreateTcpServer(localPort, true));
            Port.ObjectReceived += (sender, e) =>
            {
                if (e.Object is RequestSystemInformation)
                    Port.Send(new SystemInformation());
            };
            Port.Connect();
        }

        public void Dispose()
        {
            Port.Disconnect();
        }
    }
}
