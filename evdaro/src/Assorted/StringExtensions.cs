/*
 * Thin wrappers that expose string.IsNullOrEmpty as a static helper and string.Format as an
 * extension called on the format string.
 */
namespace evdaro.Assorted
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static string Format(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
