/*
 * Base marker with a Time timestamp; TimestampString formats FrameMarker instances at the
 * time-of-day precision setting and other markers with Time's default ToString.
 */
using System;

using evdaro.Competition;

namespace IDCam
{
    [Serializable]
    public class Marker
    {
        public Time Timestamp { get; set; } 

        public string TimestampString
        {
            get
            {
                if (this is FrameMarker)
                {
                    return Timestamp.ToString(Settings.LastSettings.TimeOfDayPrecision);
                }
                return Timestamp.ToString();
            }
        }
    }
}
