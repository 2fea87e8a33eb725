using System;
using System.Collections.Generic;
using evdaro.Communication.Timing;

namespace IDCam
{
    /// <summary>
    /// The timing devices and which of their channels record and which set evaluation markers.
    /// </summary>
    [Serializable]
    public class IDCamTimingSettings
    {
        /// <summary>One edge of the impulse starts a record and the other stops it.</summary>
        public bool UseTimyFlanke { get; set; }

        public string RecordChannel { get; set; } = "";

        public string EvaluationMarkerChannel { get; set; } = "";

        public List<TimingSettings> TimingDevices { get; set; } = new List<TimingSettings>();
    }
}
