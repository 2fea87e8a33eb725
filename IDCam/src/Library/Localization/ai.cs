using System.Globalization;

namespace IDCam.Library.Localization
{
    /// <summary>
    /// Compile stand-in for the hidden text table: it gives the number itself, no text.
    /// </summary>
    internal static class ai
    {
        internal static string nh(int n) => n.ToString(CultureInfo.InvariantCulture);
    }
}
