/*
 * Event data for a port's connection state change: the new state and the Communication port.
 */
using System;

namespace evdaro.Communication
{
    public class PortConnectionStateChangedEventArgs : EventArgs
    {
        public enumConnectionState ConnectionState
        {
            get;
            set;
        }
        public Communication Port
        {
            get;
            set;
        }
    }
}
