using System;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    public class FrameCapturedEventArgs : EventArgs
    {
        /// <summary>The OptiC3 camera's own frame time.</summary>
        public DateTime OptiC3UnixTimestamp { get; set; }
        public int SequenceNr { get; set; }
        /// <summary>The camera's time of the frame; null when the camera gives none.</summary>
        public Time Timestamp { get; set; }
        /// <summary>The JPEG.</summary>
        public byte[] Bytes { get; set; }
        /// <summary>The decoded frame; null unless the settings generate bitmaps.</summary>
        public System.Drawing.Bitmap Bitmap { get; set; }
        public Time TimeReceived { get; set; }
        public double MotionLevel { get; set; }
    }
}
