/*
 * Serializable packet carrying the timestamp a recording starts from.
 */
using evdaro.Competition;
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class StartRecording
    {
        public Time Timestamp { get; set; }
    }
}
