/*
 * Holds a time as one integer count of 1/10000 s and converts it to and from text, seconds and
 * TimeSpan. Parsing fills Value from regex groups or from a culture date, and arithmetic builds
 * new instances at TenThousandth precision so the value passes through unscaled. ToString splits
 * the magnitude into hours, minutes, seconds and a fraction cut to the digits a Precision asks
 * for. Digits and Pow10 turn a Precision into the divisor that scales between its unit and the
 * base unit.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace evdaro.Competition
{
    /// <summary>
    /// A time of day or a runtime, counted in 1/10000 s.
    /// </summary>
    [Serializable]
    public class Time
    {
        private const int UnitsPerSecond = 10000;
        /// <summary>
        /// Groups: 1 hours, 2 minutes, 3 seconds, 4 one to four fraction digits; hours need minutes
        /// before them.
        /// </summary>
        private static readonly Regex TimeText = new Regex(@"^\s*(?:(?:(\d+):)?(\d+):)?(\d+)(?:[.,](\d{1,4}))?\s*$");

        public int Value { get; set; }

        public Time()
        {
        }

        public Time(int value, Precision precision)
        {
            // Scales a count in the precision's unit to 1/10000 s: Hundredth gives 10000 / 100 =
            // 100, so 123 hundredths becomes 12300.
            Value = value * (UnitsPerSecond / Pow10(Digits(precision)));
        }

        /// <summary>
        /// Reads [[H]H:]m[m]:ss[.ffff] or s[.ffff]; else the time of day of a date-and-time text
        /// of the current culture; unreadable text gives 0.
        /// </summary>
        public Time(string text, bool notVisible)
        {
            Match m = TimeText.Match(text ?? "");
            if (m.Success)
            {
                // Example: "1:02:03.5" gives (3 + 60 * (2 + 60 * 1)) * 10000 = 37230000, then
                // fraction "5" padded to "5000" adds 5000.
                long value = (long.Parse(m.Groups[3].Value) + 60 * (Number(m.Groups[2]) + 60 * Number(m.Groups[1]))) * UnitsPerSecond;
                if (m.Groups[4].Success)
                    value += int.Parse(m.Groups[4].Value.PadRight(4, '0'));
                // Computed in long, then narrowed to int, which holds up to 214748.3647 s, about
                // 59.6 hours.
                Value = (int)value;
            }
            else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dateTime))
            {
                // Keeps only the time of day of the parsed date; if both parses fail, Value stays
                // 0.
                Value = FromTimeSpan(dateTime.TimeOfDay).Value;
            }
        }

        private static long Number(Group g)
        {
            return g.Success ? long.Parse(g.Value) : 0;
        }

        public int Seconds { get { return Value / UnitsPerSecond; } }
        public int Fractions { get { return Value % UnitsPerSecond; } }
        /// <summary>
        /// Each unit is 0.1 ms, so dividing by 10 gives milliseconds.
        /// </summary>
        public double TotalMilliseconds { get { return Value / 10.0; } }

        public TimeSpan ToTimeSpan()
        {
            // A TimeSpan tick is 100 ns and a unit 100 µs, so one unit is 1000 ticks.
            return new TimeSpan(Value * 1000L);
        }

        public static Time FromSeconds(float seconds)
        {
            // Rounds to the nearest unit: 1.23456 s becomes 12346.
            return new Time((int)Math.Round(seconds * (double)UnitsPerSecond), Precision.TenThousandth);
        }

        public static Time FromTimeSpan(TimeSpan timeSpan)
        {
            // Integer division drops ticks below one unit, toward zero for negative spans.
            return new Time((int)(timeSpan.Ticks / 1000), Precision.TenThousandth);
        }

        public static Time Zero { get { return new Time(); } }

        public static Time operator +(Time a, Time b) { return a.Add(b); }
        public static Time operator -(Time a, Time b) { return a.Subtract(b); }
        public static bool operator <(Time a, Time b) { return a.Value < b.Value; }
        public static bool operator >(Time a, Time b) { return a.Value > b.Value; }
        public static bool operator <=(Time a, Time b) { return a.Value <= b.Value; }
        public static bool operator >=(Time a, Time b) { return a.Value >= b.Value; }

        public Time Add(Time time)
        {
            return new Time(Value + time.Value, Precision.TenThousandth);
        }

        public Time Subtract(Time time)
        {
            return new Time(Value - time.Value, Precision.TenThousandth);
        }

        /// <summary>The difference, cut to the digits of the precision.</summary>
        public Time Subtract(Time time, Precision precision)
        {
            int unit = UnitsPerSecond / Pow10(Digits(precision));
            // Integer division cuts toward zero: a difference of 12349 at Hundredth (unit 100)
            // gives 12300.
            return new Time((Value - time.Value) / unit * unit, Precision.TenThousandth);
        }

        public override string ToString()
        {
            return ToString(Precision.GiveBack, true);
        }

        public string ToString(Precision precision)
        {
            return ToString(precision, false);
        }

        public string ToString(Precision precision, bool full)
        {
            return ToString(precision, full, RoundingMode.NoRounding);
        }

        /// <summary>
        /// full gives HH:mm:ss.f…; else the leading zero fields are dropped: H:mm:ss.f…, m:ss.f…
        /// or s.f…
        /// </summary>
        public string ToString(Precision precision, bool full, RoundingMode roundingMode)
        {
            int digits = Digits(precision);
            // Works on the magnitude so negative times format like positive ones; the sign is
            // added at the end.
            long magnitude = Math.Abs((long)Value);
            long seconds = magnitude / UnitsPerSecond;
            // Keeps the leading fraction digits: 4567 with two digits gives 4567 / 100 = 45.
            long fraction = magnitude % UnitsPerSecond / (UnitsPerSecond / Pow10(digits));
            // Hours are not wrapped at 24.
            long h = seconds / 3600, m = seconds / 60 % 60, s = seconds % 60;
            string text;
            if (full)
                text = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
            else if (h > 0)
                text = string.Format("{0}:{1:00}:{2:00}", h, m, s);
            else if (m > 0)
                text = string.Format("{0}:{1:00}", m, s);
            else
                text = s.ToString();
            // Pads the fraction to the digit count, so 5 with two digits shows as .05.
            text += "." + fraction.ToString(new string('0', digits));
            return (Value < 0 ? "-" : "") + text;
        }

        public string ToDifferenceString(Precision precision)
        {
            // Prefixes a sign every time, + for zero as well.
            return (Value < 0 ? "-" : "+") + new Time(Math.Abs(Value), Precision.TenThousandth).ToString(precision, false);
        }

        /// <summary>HH-mm-ss.ffff, a form that file names can hold.</summary>
        public string ToFileString()
        {
            return ToString(Precision.TenThousandth, true).Replace(":", "-");
        }

        public string ToDaldemexTime(Precision precision)
        {
            return ToString(precision, true);
        }

        private static int Digits(Precision precision)
        {
            switch (precision)
            {
                case Precision.Tenth: return 1;
                case Precision.Hundredth:
                case Precision.Centiseconds:
                case Precision.Fractions100: return 2;
                default: return 4;
            }
        }

        /// <summary>
        /// Only 1, 2 or 4 digits are asked for here, so the result is at most 10000.
        /// </summary>
        private static int Pow10(int digits)
        {
            int result = 1;
            for (int i = 0; i < digits; i++)
                result *= 10;
            return result;
        }
    }
}
