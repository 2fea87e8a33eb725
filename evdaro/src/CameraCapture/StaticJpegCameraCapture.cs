using System.ComponentModel;
using System.IO;
using System.Threading;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A camera that shows one JPEG file: the file is a new frame every FrameInterval ms.
    /// </summary>
    public class StaticJpegCameraCapture : CameraCapture
    {
        private Timer timer;

        public StaticJpegCameraCaptureSettings Settings { get; }

        public StaticJpegCameraCapture(ISynchronizeInvoke sync, StaticJpegCameraCaptureSettings settings)
            : base(sync, settings)
        {
            Settings = settings;
        }

        public override void Start()
        {
            byte[] jpeg = File.ReadAllBytes(Settings.Filename);
            timer = new Timer(state => OnFrameCaptured(NewFrame((byte[])jpeg.Clone())), null, 0, Settings.FrameInterval);
        }

        public override void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
