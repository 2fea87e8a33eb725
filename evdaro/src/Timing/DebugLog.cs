/*
 * Writes text unchanged as one line to the trace listeners.
 */
using System.Diagnostics;

namespace evdaro.Timing
{
    public static class DebugLog
    {
        public static void Write(string text)
        {
            Trace.WriteLine(text);
        }
    }
}
