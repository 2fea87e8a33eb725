using System;
using System.ComponentModel;
using evdaro.Assorted;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A camera that raises its frames, and for timing cameras channel times and clock syncs. The
    /// sender of every event is the camera itself.
    /// </summary>
    public abstract class CameraCapture
    {
        protected readonly ISynchronizeInvoke synchronizationObject;

        protected CameraCapture(ISynchronizeInvoke sync, CameraCaptureSettings settings)
        {
            synchronizationObject = sync;
            BaseSettings = settings;
        }

        public CameraCaptureSettings BaseSettings { get; }

        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        public event EventHandler<TimeReceivedEventArgs> TimeReceived;
        public event EventHandler<CameraSyncChangedEventArgs> SyncChanged;

        public abstract void Start();

        public abstract void Stop();

        /// <summary>
        /// A frame of a camera that gives no time of its own: the JPEG, its bitmap when the
        /// settings ask for it, and the time it arrived.
        /// </summary>
        protected FrameCapturedEventArgs NewFrame(byte[] jpeg)
        {
            return new FrameCapturedEventArgs
            {
                Bytes = jpeg,
                Bitmap = BaseSettings.GenerateBitmapSource ? new System.Drawing.Bitmap(new System.IO.MemoryStream(jpeg)) : null,
                TimeReceived = evdaro.Competition.Clock.CurrentTime
            };
        }

        protected void OnFrameCaptured(FrameCapturedEventArgs e)
        {
            Events.OnEvent(FrameCaptured, this, e, synchronizationObject);
        }

        protected void OnTimeReceived(TimeReceivedEventArgs e)
        {
            Events.OnEvent(TimeReceived, this, e, synchronizationObject);
        }

        protected void OnSyncChanged(CameraSyncChangedEventArgs e)
        {
            Events.OnEvent(SyncChanged, this, e, synchronizationObject);
        }
    }
}
