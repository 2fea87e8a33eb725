/*
 * Serializable packet carrying a System.Drawing point used as an offset.
 */
using System;
using System.Drawing;

namespace IDCam.Packets
{
    [Serializable]
    public class MoveVisibleCameraDisplay
    {
        public Point Offset { get; set; }
    }
}
