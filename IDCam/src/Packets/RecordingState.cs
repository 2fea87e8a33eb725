/*
 * Serializable packet stating whether recording is active.
 */
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class RecordingState
    {
        public bool IsRecording { get; set; }
    }
}
