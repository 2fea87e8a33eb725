using System;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// A port to a timing device. An OptiC3 ends its messages with CR NUL.
    /// </summary>
    [Serializable]
    public class TimingSettings : CommunicationSettings
    {
        private Devices device;

        public Devices Device
        {
            get { return device; }
            set
            {
                device = value;
                if (value == Devices.OptiC3)
                    LineEndDelimiter = new[] { 13, 0 };
            }
        }
    }
}
