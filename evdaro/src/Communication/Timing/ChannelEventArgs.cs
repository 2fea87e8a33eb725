/*
 * Event data for one impulse on a timing channel, as Timing raises it.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    /// <summary>An impulse on a timing channel.</summary>
    public class ChannelEventArgs : EventArgs
    {
        public string Channel { get; set; }
        public Time Time { get; set; }
        /// <summary>
        /// True for an end impulse, marked '/' in the impulse line.
        /// </summary>
        public bool Flanke { get; set; }
        public string Bib { get; set; }
        public Time Runtime { get; set; }
    }
}
