/*
 * Serializable packet wrapping one evaluation marker, which the constructor creates so that Marker
 * starts out non-null.
 */
using evdaro.Competition;
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class SetMarker
    {
        public SetMarker()
        {
            Marker = new EvaluationMarker();
        }

        public EvaluationMarker Marker { get; set; }
    }
}
