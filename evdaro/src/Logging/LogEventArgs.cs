/*
 * Event data carrying one text for a log entry.
 */
using System;

namespace evdaro.Logging
{
    public class LogEventArgs : EventArgs
    {
        public string Text { get; set; }
    }
}
