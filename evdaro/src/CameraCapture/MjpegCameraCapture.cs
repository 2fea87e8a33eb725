using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A camera that serves its frames as a multipart JPEG stream over HTTP. A background thread
    /// reads the stream and raises one frame per part until Stop, or until the stream ends.
    /// </summary>
    public class MjpegCameraCapture : CameraCapture
    {
        private readonly string url;
        private TcpClient connection;

        public MjpegCameraCaptureSettings Settings { get; }

        public MjpegCameraCapture(ISynchronizeInvoke sync, MjpegCameraCaptureSettings settings)
            : this(sync, settings, settings.Url)
        {
            Settings = settings;
        }

        protected MjpegCameraCapture(ISynchronizeInvoke sync, CameraCaptureSettings settings, string url)
            : base(sync, settings)
        {
            this.url = url;
        }

        public override void Start()
        {
            connection = new TcpClient();
            new Thread(Read) { IsBackground = true }.Start(connection);
        }

        public override void Stop()
        {
            connection?.Close();
            connection = null;
        }

        protected virtual void OnStreamOpened()
        {
        }

        protected virtual void OnStreamClosed()
        {
        }

        /// <summary>
        /// Sends the GET, skips the response headers, then reads each part's headers up to the
        /// blank line and Content-Length bytes of JPEG.
        /// </summary>
        private void Read(object state)
        {
            try
            {
                TcpClient client = (TcpClient)state;
                Uri uri = new Uri(url);
                client.Connect(uri.Host, uri.Port);
                Stream stream = client.GetStream();
                byte[] get = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority + "\r\n\r\n");
                stream.Write(get, 0, get.Length);
                if (!(ReadLine(stream) ?? "").Contains(" 200 "))
                    return;
                while (ReadLine(stream)?.Length > 0)
                {
                }
                OnStreamOpened();
                try
                {
                    int length = -1;
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring("Content-Length:".Length).Trim());
                        else if (line.Length == 0 && length >= 0)
                        {
                            byte[] jpeg = new byte[length];
                            for (int read = 0, n; read < length; read += n)
                                if ((n = stream.Read(jpeg, read, length - read)) == 0)
                                    return;
                            OnFrameCaptured(NewFrame(jpeg));
                            length = -1;
                        }
                    }
                }
                finally
                {
                    OnStreamClosed();
                }
            }
            catch (Exception)
            {
                // The connection was refused or closed, or the stream failed: the reader ends.
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)b);
            }
            return null;
        }
    }
}
