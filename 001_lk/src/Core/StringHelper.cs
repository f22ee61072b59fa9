using System;

namespace lk.Core
{
    public static class StringHelper
    {
        /// <summary>The text after the marker; "" when the text or the marker is missing.</summary>
        public static string Substring(this string text, string from, StringComparison comparison)
        {
            int start = text == null ? -1 : text.IndexOf(from, comparison);
            return start < 0 ? "" : text.Substring(start + from.Length);
        }

        /// <summary>The text between the two markers; "" when the text or a marker is missing.</summary>
        public static string Substring(this string text, string from, string to, StringComparison comparison = StringComparison.Ordinal)
        {
            string rest = Substring(text, from, comparison);
            int end = rest.IndexOf(to, comparison);
            return end < 0 ? "" : rest.Substring(0, end);
        }
    }
}
