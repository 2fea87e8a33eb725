/*
 * Event data for a time that a camera reports on a channel, along with its Flanke value.
 */
using System;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    public class TimeReceivedEventArgs : EventArgs
    {
        public string Channel { get; set; }
        public Time Timestamp { get; set; }
        public bool Flanke { get; set; }
    }
}
