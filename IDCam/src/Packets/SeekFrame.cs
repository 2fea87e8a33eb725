/*
 * Serializable packet carrying the single flag GoToNextFrame.
 */
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class SeekFrame
    {
        public bool GoToNextFrame { get; set; }
    }
}
