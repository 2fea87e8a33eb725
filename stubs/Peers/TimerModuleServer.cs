// Stand-in for the camera's timer module (TCP, port 9999 on a camera), on 127.0.0.1. It takes
// one client at a time, records every byte and the text commands, and answers as the module does: NSF? with
// its version, GETSYNCSTATE? with its sync state, KAMUdddd with itself, other text with OK; no
// answer to RS485MODE, to RS-485 frames, to #dddd heat ids or to the commands in Silent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Peers
{
    public class TimerModuleServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly MemoryStream _raw = new MemoryStream();
        private Socket _client;

        public List<string> Commands { get; } = new List<string>();
        public HashSet<string> Silent { get; } = new HashSet<string>();
        private const string Version = "010203";
        private const int SyncState = 1;
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        public byte[] Raw { get { lock (_raw) return _raw.ToArray(); } }

        public TimerModuleServer(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    _client = _listener.AcceptSocket();
                    _client.NoDelay = true;
                    try
                    {
                        byte[] buffer = new byte[4096];
                        int count;
                        while ((count = _client.Receive(buffer)) > 0)
                        {
                            lock (_raw) _raw.Write(buffer, 0, count);
                            if (buffer[0] == 0x01)
                                continue;
                            foreach (string command in Encoding.ASCII.GetString(buffer, 0, count).Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                lock (Commands) Commands.Add(command);
                                string answer = Answer(command);
                                if (answer != null)
                                    Push(Encoding.ASCII.GetBytes(answer + "\r"));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string Answer(string command)
        {
            if (Silent.Contains(command) || command == "RS485MODE" || command.StartsWith("#"))
                return null;
            if (command == "NSF?")
                return "NSF" + Version;
            if (command == "GETSYNCSTATE?")
                return "SYNCSTATE:" + SyncState;
            if (command.StartsWith("KAMU"))
                return command;
            return "OK";
        }

        /// <summary>Sends the bytes to the client in one write.</summary>
        public void Push(byte[] bytes)
        {
            _client.Send(bytes);
        }

        public void DropClient()
        {
            _client.Shutdown(SocketShutdown.Both);
            _client.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _client?.Close();
        }
    }
}
