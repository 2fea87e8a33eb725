// Stand-in for the vendor's encryption library (evdaro.Encryption): its cipher is not in the
// code, so it decrypts nothing.
using System;

namespace evdaro.Encryption
{
    public static class Encryption
    {
        public static string Decrypt(string text, string key)
        {
            throw new NotSupportedException("The cipher is not available.");
        }
    }
}
