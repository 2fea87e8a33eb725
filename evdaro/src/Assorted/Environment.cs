using System;
using System.IO;

namespace evdaro.Assorted
{
    public static class Environment
    {
        /// <summary>True in a 64-bit process.</summary>
        public static bool IsX64
        {
            get { return IntPtr.Size == 8; }
        }

        /// <summary>
        /// Puts replacement in place of each character that a file name cannot hold.
        /// </summary>
        public static string ToSafeFilename(string name, string replacement, char replacementChar)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), replacement);
            return name;
        }
    }
}
