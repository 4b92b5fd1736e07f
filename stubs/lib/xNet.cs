// Stand-in for xNet's Html string helpers (xNet is not served by a registry): the two members the program calls.
using System;
using System.Collections.Generic;

namespace xNet
{
    public static class Html
    {
        /// <summary>The text between the first left and the next right after it; empty when either is missing.</summary>
        public static string Substring(this string str, string left, string right, StringComparison comparsion = StringComparison.Ordinal)
        {
            if (string.IsNullOrEmpty(str)) return string.Empty;
            int start = str.IndexOf(left, comparsion);
            if (start == -1) return string.Empty;
            start += left.Length;
            int end = str.IndexOf(right, start, comparsion);
            return end == -1 ? string.Empty : str.Substring(start, end - start);
        }

        /// <summary>Every text between left and the next right, left to right.</summary>
        public static string[] Substrings(this string str, string left, string right, StringComparison comparsion = StringComparison.Ordinal)
        {
            var found = new List<string>();
            if (string.IsNullOrEmpty(str)) return found.ToArray();
            int position = 0;
            while (true)
            {
                int start = str.IndexOf(left, position, comparsion);
                if (start == -1) break;
                start += left.Length;
                int end = str.IndexOf(right, start, comparsion);
                if (end == -1) break;
                found.Add(str.Substring(start, end - start));
                position = end + right.Length;
            }
            return found.ToArray();
        }
    }
}
