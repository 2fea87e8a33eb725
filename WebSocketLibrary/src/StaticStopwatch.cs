/*
 * Times one interval at a time for the whole process with one shared static Stopwatch. StartNew
 * replaces it with a freshly started one, and either Stop method stops it and reads the elapsed
 * time. All callers share this state, so overlapping measurements overwrite each other.
 */
using System.Diagnostics;

namespace WebSocketLibrary
{
    public static class StaticStopwatch
    {
        private static System.Diagnostics.Stopwatch m_hStopwatch = new System.Diagnostics.Stopwatch();
        private static long m_lSwFrequency = System.Diagnostics.Stopwatch.Frequency;

        public static void StartNew()
        {
            if (m_hStopwatch != null)
            {
                m_hStopwatch = System.Diagnostics.Stopwatch.StartNew();
            }
        }

        public static long StopAndReturnElapsedMilliseconds()
        {
            long lElapsedMs = -1;
            if (m_hStopwatch != null)
            {
                m_hStopwatch.Stop();
                lElapsedMs = m_hStopwatch.ElapsedMilliseconds;
            }
            return lElapsedMs;
        }

        public static int StopAndReturnElapsedMicroSeconds()
        {
            int nElapsedMicroSeconds = 0;
            if (m_hStopwatch != null)
            {
                if (m_lSwFrequency > 0)
                {
                    m_hStopwatch.Stop();
                    // Ticks are scaled before dividing: 25,000 ticks at a frequency of 10,000,000
                    // give 2,500 µs.
                    nElapsedMicroSeconds = HLib.SaveCastToInt32WithSaturation((m_hStopwatch.ElapsedTicks * 1000 * 1000) / m_lSwFrequency);
                }
            }
            return nElapsedMicroSeconds;
        }
    }
}
