/*
 * Serializable packet carrying the sender's current time.
 */
using evdaro.Competition;
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class Sync
    {
        public Time CurrentTime { get; set; }
    }
}
