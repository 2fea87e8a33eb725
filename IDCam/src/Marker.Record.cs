/*
 * A record marker notes why a recording was triggered, with optional description, channel, runtime
 * and Begin/End times, and formats that information for display.
 */
using System;

using evdaro.Assorted;

namespace IDCam
{
    [Serializable]
    public class RecordMarker : Marker
    {
        public enum RecordReasons
        {
            Manual,
            Impulse,
            OptiManual,
            OptiImpulse,
            MotionDetected,
            TimyChannelState
        }


        public string Description { get; set; }

        public evdaro.Competition.Time Begin { get; set; }

        public evdaro.Competition.Time End { get; set; }

        public string Channel { get; set; }

        public string Runtime { get; set; }

        public RecordReasons Reason { get; set; }

        /// <summary>
        /// Begin and End start at Time.Zero rather than null.
        /// </summary>
        public RecordMarker()
        {
            Begin = evdaro.Competition.Time.Zero;
            End = evdaro.Competition.Time.Zero;
        }

        public override string ToString()
        {
            return Library.Localization.Strings.RecordingMarkerString.Format(Summary);
        }

        public string ReasonOrChannel
        {
            get
            {
                // Reason Impulse, Channel "C0" and Runtime "12.3" give "Impulse (C0) / 12.3"; an
                // empty channel drops the parenthesis.
                var r = Reason.ToString() + (string.IsNullOrEmpty(Channel) ? "" : " (" + Channel + ")");


                if (!string.IsNullOrEmpty(Runtime))
                {
                    if (r.Length > 0)
                    {
                        r += " / ";
                    }
                    r += Runtime;
                }

                return r;
            }
        }

        public string Summary
        {
            get
            {
                // A non-null Description follows a comma inside the parentheses, so Reason Manual
                // with Description "start" gives "<time> (Manual, start)"; an empty Description
                // still adds the comma.
                return string.Format("{0} ({1}{2})", Timestamp.ToString(), Reason, Description != null ? ", " + Description : "");
            }
        }
    }

}
