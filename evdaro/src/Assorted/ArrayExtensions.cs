/*
 * Helpers for byte and generic arrays: join two arrays, find every non-overlapping occurrence of a
 * byte pattern, and take an array's tail. BufferProcessing uses all three to collect received
 * bytes, find delimiters and keep what is left over.
 */
using System;
using System.Collections.Generic;

namespace evdaro.Assorted
{
    public static class ArrayExtensions
    {
        /// <summary>a followed by b.</summary>
        public static T[] ConcatArrays<T>(T[] a, T[] b)
        {
            T[] result = new T[a.Length + b.Length];
            Array.Copy(a, result, a.Length);
            Array.Copy(b, 0, result, a.Length, b.Length);
            return result;
        }

        /// <summary>The start indexes of the non-overlapping matches of pattern, ascending.</summary>
        public static int[] Locate(this byte[] self, byte[] pattern)
        {
            List<int> indexes = new List<int>();
            // The loop stops at the last index where a whole pattern still fits, so self[i + j]
            // stays in range. A pattern longer than self gives no matches.
            for (int i = 0; i <= self.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && self[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                {
                    indexes.Add(i);
                    // Jumping past the match keeps matches from overlapping. For example, "aa" in
                    // "aaaa" yields 0 and 2, not 0, 1 and 2.
                    i += pattern.Length - 1;
                }
            }
            return indexes.ToArray();
        }

        /// <summary>The elements from start to the end.</summary>
        public static T[] GetElementsFromEnd<T>(this T[] a, int start)
        {
            // The result holds a.Length - start elements. A length of 10 with start 4 gives the
            // last 6 elements, and start equal to a.Length gives an empty array.
            T[] result = new T[Math.Max(0, a.Length - start)];
            Array.Copy(a, start, result, 0, result.Length);
            return result;
        }
    }
}
