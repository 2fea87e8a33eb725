/*
 * Serializable packet carrying the single flag ZoomIn.
 */
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class SetZoom
    {
        public bool ZoomIn { get; set; }
    }
}
