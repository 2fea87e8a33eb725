// Stand-in for the timing TCP port (9999) of an OptiC3-style camera, for tests and runs on
// 127.0.0.1. In ASCII mode it reads CR-ended lines (NUL bytes dropped) and answers "ui" with its
// supply voltage; "RS485MODE" switches it to pass-through, where SOH..EOT frames are unslipped and
// parsed, until the OptiLeaveRs485Mode frame (addr 2, cmd 0x11) switches it back. It records
// every byte it receives, the lines and the frames, and sends lines and impulses as the camera
// does (CR NUL ended). It serves one client at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldemex.WTN.Command;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Slip;

namespace Stubs.Peers
{
    public class CameraTimingPort : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ManualResetEvent _closed = new ManualResetEvent(false);
        private readonly MemoryStream _received = new MemoryStream();
        private TcpClient _client;

        public List<string> Lines { get; } = new List<string>();
        public List<Rs485Command> Frames { get; } = new List<Rs485Command>();
        public float Voltage { get; set; } = 12.6f;

        public CameraTimingPort(int port = 9999)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public byte[] Received { get { lock (_received) return _received.ToArray(); } }

        /// <summary>Waits until a client has closed its side.</summary>
        public bool WaitForClose(int timeout) { return _closed.WaitOne(timeout); }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (_client = _listener.AcceptTcpClient())
                        Read(_client.GetStream());
                    _client = null;
                    _closed.Set();
                }
            }
            catch (Exception) { }
        }

        private void Read(Stream stream)
        {
            try
            {
                List<byte> pending = new List<byte>();
                bool rs485 = false;
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    lock (_received) _received.WriteByte((byte)b);
                    if (!rs485)
                    {
                        if (b == 0) continue;
                        if (b != '\r') { pending.Add((byte)b); continue; }
                        string line = Encoding.ASCII.GetString(pending.ToArray());
                        pending.Clear();
                        lock (Lines) Lines.Add(line);
                        rs485 = line == "RS485MODE";
                        if (line == "ui")
                            PushLine("Info\r\nPower:" + Voltage.ToString(CultureInfo.GetCultureInfo("en-US")) + "V");
                    }
                    else if (b == DaldemexSLIPer.SOH || pending.Count > 0)
                    {
                        pending.Add((byte)b);
                        if (b != DaldemexSLIPer.EOT) continue;
                        byte[] data = DaldemexSLIPer.Unslip(pending.ToArray(), pending.Count);
                        Rs485Command cmd;
                        // A frame that its typed class refuses (a basic state of another length) is kept untyped.
                        try { cmd = Rs485Command.ParseCommand(data); }
                        catch (InvalidCommandPacketException) { cmd = Rs485Command.ParseCommand(data, true); }
                        pending.Clear();
                        lock (Frames) Frames.Add(cmd);
                        rs485 = !(cmd.Addr == Rs485Command.OPTIC_DEVICE_ADDR && cmd.Cmd == (byte)Rs485Command.OptiCommandId.LEAVE_RS485_MODE);
                    }
                }
            }
            catch (IOException) { }
        }

        /// <summary>Sends a line as the camera ends it, with CR NUL.</summary>
        public void PushLine(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\0");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends an impulse line: marker, number, channel, start or end, HH:mm:ss.ffff.</summary>
        public void PushImpulse(char marker, int channel, bool end, string time)
        {
            PushLine(marker + "0001 C" + channel + (end ? "/" : " ") + " " + time + " 00");
        }

        public void Dispose()
        {
            _listener.Stop();
            _client?.Close();
        }
    }
}
