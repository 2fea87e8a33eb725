// Stand-in for a camera's NetMQ image stream (tcp://<host>:5001), on 127.0.0.1: a publisher of
// JPEG frames carrying the camera's APP0/APP1 header with timestamp, line rate and frame count.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace Stubs.Peers
{
    public class JpegFramePublisher : IDisposable
    {
        private readonly PublisherSocket _publisher = new PublisherSocket();
        private Timer _timer;

        public JpegFramePublisher(int port = 5001)
        {
            _publisher.Bind("tcp://127.0.0.1:" + port);
        }

        /// <summary>
        /// A 16x8 JPEG: SOI, APP0 with the total length, one comment segment, APP1 with the camera's
        /// header fields, then the rest of a baseline JPEG.
        /// </summary>
        public static byte[] BuildFrame(long timestamp, int frameCount, short lineRate)
        {
            byte[] jpeg;
            using (var bitmap = new Bitmap(16, 8))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            byte[] app1 = new byte[26];
            app1[0] = 0xFF; app1[1] = 0xE1; app1[3] = 24;
            BitConverter.GetBytes(timestamp).CopyTo(app1, 4);
            app1[12] = 1;
            BitConverter.GetBytes(lineRate).CopyTo(app1, 18);
            BitConverter.GetBytes(frameCount).CopyTo(app1, 22);
            byte[] comment = { 0xFF, 0xFE, 0x00, 0x04, 0x68, 0x69 };
            int length = 2 + 8 + comment.Length + app1.Length + jpeg.Length - 2;
            byte[] app0 = { 0xFF, 0xE0, 0x00, 0x06, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
            return new byte[] { 0xFF, 0xD8 }.Concat(app0).Concat(comment).Concat(app1).Concat(jpeg.Skip(2)).ToArray();
        }

        public void Publish(byte[] frame)
        {
            lock (_publisher)
                _publisher.SendFrame(frame);
        }

        public void StartRepeating(byte[] frame, int intervalMs = 100)
        {
            _timer = new Timer(state => Publish(frame), null, 0, intervalMs);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            Stop();
            lock (_publisher)
                _publisher.Dispose();
        }
    }
}
