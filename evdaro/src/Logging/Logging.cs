/*
 * Writes log entries to the System.Diagnostics trace listeners, one line each: time with
 * milliseconds, type, text and any exception. The overloads without a type write as Information.
 */
using System;
using System.Diagnostics;

namespace evdaro.Logging
{
    /// <summary>
    /// Writes one trace line per entry: time, type, text and any exception.
    /// </summary>
    public class Logging
    {
        private static Logging _defaultLogging;

        public static Logging DefaultLogging
        {
            // Created on first access and reused afterwards.
            get { return _defaultLogging ?? (_defaultLogging = new Logging()); }
        }

        public void Log(LogTypes type, string text, Exception exception = null)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + type + " " + text + (exception == null ? "" : ": " + exception));
        }

        public void Log(string text, Exception exception = null)
        {
            Log(LogTypes.Information, text, exception);
        }

        public void LogLine(string text)
        {
            Log(LogTypes.Information, text);
        }
    }
}
