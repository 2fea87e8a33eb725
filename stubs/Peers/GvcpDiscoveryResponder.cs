// Stand-in for a camera's discovery responder (UDP 3956), on 127.0.0.1: it answers each
// DISCOVERY_CMD with a 256-byte DISCOVERY_ACK to its sender, holding its MAC, IP, names, version
// and serial; with Silent set it answers nothing.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.Peers
{
    public class GvcpDiscoveryResponder : IDisposable
    {
        private readonly UdpClient _udp;

        public List<byte[]> Requests { get; } = new List<byte[]>();
        public bool Silent { get; set; }
        private static readonly byte[] MacAddress = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
        private const uint DaldemexWord = 1;
        private const string UserName = "finish-cam";
        private const string Version = "1.2.3";
        private const string SerialNumber = "SN0042";

        public GvcpDiscoveryResponder(int port = 3956)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _udp.BeginReceive(Received, null);
        }

        private void Received(IAsyncResult ar)
        {
            IPEndPoint sender = null;
            byte[] request;
            try
            {
                request = _udp.EndReceive(ar, ref sender);
            }
            catch (Exception)
            {
                return;
            }
            lock (Requests) Requests.Add(request);
            if (!Silent && request.Length == 8 && request[0] == 0x42 && request[3] == 0x02)
            {
                byte[] ack = Ack(request[6], request[7]);
                _udp.Send(ack, ack.Length, sender);
            }
            _udp.BeginReceive(Received, null);
        }

        private byte[] Ack(byte idHigh, byte idLow)
        {
            byte[] ack = new byte[256];
            ack[3] = 0x03;
            ack[5] = 0xF8;
            ack[6] = idHigh; ack[7] = idLow;
            MacAddress.CopyTo(ack, 18);
            for (int i = 0; i < 4; i++)
                ack[32 + i] = (byte)(DaldemexWord >> (24 - 8 * i));
            IPAddress.Loopback.GetAddressBytes().CopyTo(ack, 44);
            Encoding.ASCII.GetBytes(Version).CopyTo(ack, 144);
            Encoding.ASCII.GetBytes(SerialNumber).CopyTo(ack, 224);
            Encoding.ASCII.GetBytes(UserName).CopyTo(ack, 240);
            return ack;
        }

        public void Dispose()
        {
            _udp.Close();
        }
    }
}
