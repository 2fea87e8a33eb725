/*
 * Serializable packet that pairs a captured bitmap with its timestamp.
 */
using evdaro.Competition;
using System;
using System.Drawing;

namespace IDCam.Packets
{
    [Serializable]
    public class Frame
    {
        public Time Timestamp { get; set; }

        public Bitmap Bitmap { get; set; }
    }
}
