/*
 * Event data pairing a bib with a speed value.
 */
using System;

namespace evdaro.Communication.Timing
{
    public class SpeedEventArgs : EventArgs
    {
        public string Bib { get; set; }
        public double Speed { get; set; }
    }
}
