using System;
using System.ComponentModel;
using System.Threading;
using evdaro.Communication.Timing;
using evdaro.Competition;
using PelraVik.OptiC3;
using WebSocketLibrary;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// An OptiC3 camera as a capture: its frames come from the camera's image stream with the
    /// camera's time and frame count; its timing link gives channel times and clock syncs.
    /// </summary>
    public class DaldemexOptiC3Camera : CameraCapture, IJpegToProcessingStage, INetMQImageReaderInterface
    {
        /// <summary>
        /// An unspecified-kind epoch, so the camera's count becomes a date with no time-zone
        /// conversion.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        /// <summary>
        /// One reader for the camera's lifetime; each Start runs its loop on a new thread.
        /// </summary>
        private readonly ImageNetMQReaderThread reader = new ImageNetMQReaderThread();

        public OptiC3 opti;

        public DaldemexOptiC3CameraSettings Settings { get; }

        public DaldemexOptiC3Camera(ISynchronizeInvoke sync, DaldemexOptiC3CameraSettings settings, evdaro.Logging.Logging logging)
            : base(sync, settings)
        {
            Settings = settings;
            // Handlers are attached here, so channel and sync events flow as soon as Start
            // connects the timing link.
            opti = new OptiC3(settings.Settings, logging);
            opti.Timing.Channel += Timing_Channel;
            opti.Timing.SyncChanged += Timing_SyncChanged;
        }

        public void SyncToNextImpulse(Time time)
        {
            opti.Timing.SyncToNextImpulse(time);
        }

        public override void Start()
        {
            opti.Start();
            string host = string.IsNullOrEmpty(Settings.Settings.Host) ? "localhost" : Settings.Settings.Host;
            reader.SetTheThreadParameter(new IMZMQ_THREAD_PARAMETER { strConnectUrl = "tcp://" + host + ":" + Def.c_DefZMQReadPort, hIToRecordingStage = this }, this);
            // A background thread, so a running reader does not keep the process alive.
            new Thread(reader.ThreadProc) { IsBackground = true }.Start();
        }

        public override void Stop()
        {
            // The reader leaves its loop and stops before the camera's links close.
            reader.ThreadLeaveWorkingLoop();
            reader.ThreadStopRunning();
            opti.Stop();
        }

        /// <summary>
        /// One JPEG of the stream: its header gives the camera time (µs since 1970) and the frame
        /// count; a frame without the header has no camera time.
        /// </summary>
        public void IAsyJpegImageBlock(byte[] byJpegImage, int nBytesReceived)
        {
            var header = new JPEG_HDR_C();
            WsImageConverter.NewExtractTheTimeStamp(ref header, nBytesReceived, byJpegImage);
            var e = new FrameCapturedEventArgs
            {
                Bytes = byJpegImage,
                SequenceNr = header.n32FrameCount,
                TimeReceived = Clock.CurrentTime,
                Bitmap = Settings.GenerateBitmapSource ? WsImageConverter.ConvertImage2Bitmap(WsImageConverter.ByteArrayToImage(byJpegImage)) : null
            };
            // A zero stamp means no header: both timestamps keep their defaults and lastTimestamp
            // does not move.
            if (header.n64TimeStamp != 0)
            {
                // Microseconds times 10 give 100 ns ticks; 1,500,000 µs becomes 15,000,000 ticks,
                // 1.5 s after the epoch.
                e.OptiC3UnixTimestamp = UnixEpoch.AddTicks(header.n64TimeStamp * 10);
                e.Timestamp = Time.FromTimeSpan(e.OptiC3UnixTimestamp.TimeOfDay);
                // Static, so it holds the latest stamped frame of any OptiC3 camera.
                ImageAndDataReceivedEventArgs.lastTimestamp = e.Timestamp;
            }
            OnFrameCaptured(e);
        }

        public void INetMQTerminationMessage(string strMessage)
        {
            opti.Log.Log(strMessage);
        }

        public void INetMQThreadConnectException(string strMessage)
        {
            opti.Log.Log(strMessage);
        }

        private void Timing_Channel(object sender, ChannelEventArgs e)
        {
            OnTimeReceived(new TimeReceivedEventArgs { Channel = e.Channel, Timestamp = e.Time, Flanke = e.Flanke });
        }

        private void Timing_SyncChanged(object sender, SyncChangedEventArgs e)
        {
            OnSyncChanged(new CameraSyncChangedEventArgs { Time = e.Time });
        }
    }
}
