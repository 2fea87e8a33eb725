/*
 * Serializable packet holding a bib and a channel, both as strings.
 */
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class SeekBib
    {
        public string Bib { get; set; }

        public string Channel { get; set; }
    }
}
