/*
 * Event data carrying the time of a camera's clock synchronization.
 */
using System;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    public class CameraSyncChangedEventArgs : EventArgs
    {
        public Time Time { get; set; }
    }
}
