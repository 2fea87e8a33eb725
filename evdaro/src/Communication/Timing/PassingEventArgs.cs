/*
 * Event data naming a bib, a code and a channel together with a Time.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    public class PassingEventArgs : EventArgs
    {
        public string Bib { get; set; }
        public string Code { get; set; }
        public string Channel { get; set; }
        public Time Time { get; set; }
    }
}
