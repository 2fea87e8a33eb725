using System;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    public class ImageAndDataReceivedEventArgs : EventArgs
    {
        /// <summary>The camera time of the last OptiC3 frame that had one.</summary>
        public static Time lastTimestamp;
    }
}
