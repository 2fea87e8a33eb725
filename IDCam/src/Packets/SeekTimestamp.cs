/*
 * Serializable packet carrying a timestamp and a channel name.
 */
using evdaro.Competition;
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class SeekTimestamp
    {
        public Time Timestamp { get; set; }

        public string Channel { get; set; }
    }
}
