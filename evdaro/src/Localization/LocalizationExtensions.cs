/*
 * Formats a string with arguments by the current culture's number and date rules.
 */
using System.Globalization;

namespace evdaro.Localization
{
    public static class LocalizationExtensions
    {
        public static string Localize(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
