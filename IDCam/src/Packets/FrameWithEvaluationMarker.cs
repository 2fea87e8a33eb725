/*
 * Serializable packet that bundles an evaluation marker, a timestamp and an array of bitmaps with
 * a clicked point and a camera index.
 */
using evdaro.Competition;
using System;
using System.Drawing;
using System.Windows;

namespace IDCam.Packets
{
    [Serializable]
    public class FrameWithEvaluationMarker
    {
        public EvaluationMarker EvaluationMarker { get; set; }

        public Time Timestamp { get; set; }

        public Bitmap[] Bitmaps { get; set; }

        public System.Windows.Point ClickedPoint { get; set; }

        public int ClickedCameraIndex { get; set; }
    }
}
