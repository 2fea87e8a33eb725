using System;

namespace evdaro.Competition
{
    /// <summary>
    /// The program's time of day: the local clock plus an offset that Set adjusts.
    /// </summary>
    public static class Clock
    {
        private static TimeSpan _offset = TimeSpan.Zero;

        public static Time CurrentTime
        {
            get { return Time.FromTimeSpan(DateTime.Now.TimeOfDay + _offset); }
        }

        public static void Set(Time time)
        {
            _offset = time.ToTimeSpan() - DateTime.Now.TimeOfDay;
        }
    }
}
