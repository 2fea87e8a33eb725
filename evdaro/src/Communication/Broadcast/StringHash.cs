/*
 * Computes a 32-bit string hash by XOR-ing each UTF-16 character into the FNV offset basis and
 * multiplying by the FNV prime.
 */
namespace evdaro.Communication.Broadcast
{
    /// <summary>
    /// https://stackoverflow.com/questions/581635/where-can-i-download-the-name-that-everyone-seems-to-be-using-for-strings-hashing
    /// </summary>
    internal sealed class StringHash
    {
        internal static uint GetFNV1Hash(string s)
        {
            // Null yields 0; an empty string yields 2166136261.
            if (s == null)
                return 0;

            uint hash = 2166136261;

            foreach (var item in s)
                hash = ((uint)item ^ hash) * 16777619;

            return hash;
        }
    }
}
