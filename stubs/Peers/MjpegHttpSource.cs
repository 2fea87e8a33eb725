// Stand-in for an MJPEG network camera (an HTTP multipart JPEG stream) on 127.0.0.1: each client
// gets the multipart header, then the JPEGs as parts, one every Interval ms, over and over.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Peers
{
    public class MjpegHttpSource : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly IList<byte[]> _jpegs;

        private const int Interval = 50;
        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/mjpg/video.mjpg"; } }

        public MjpegHttpSource(IList<byte[]> jpegs)
        {
            _jpegs = jpegs;
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                byte[] request = new byte[4096];
                stream.Read(request, 0, request.Length);
                Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                for (int i = 0; ; i = (i + 1) % _jpegs.Count)
                {
                    Write(stream, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + _jpegs[i].Length + "\r\n\r\n");
                    stream.Write(_jpegs[i], 0, _jpegs[i].Length);
                    Write(stream, "\r\n");
                    Thread.Sleep(Interval);
                }
            }
            catch (Exception) { }
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Drops the clients.</summary>
        public void Close()
        {
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            Close();
        }
    }
}
