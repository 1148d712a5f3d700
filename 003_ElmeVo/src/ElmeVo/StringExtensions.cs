/*
 * Ordinal search helpers that limit the search to a start..end range, plus a helper that wraps a
 * string in double quotes.
 */
using System;

namespace ElmeVo
{
    public static class StringExtensions
    {
        /* start > end return "not found" */
        public static int IndexOf_SE(this string source, char c, int start, int end)
        {
            if (start > end) return -1;
            // end is exclusive, so the search covers start to end-1, and start == end finds
            // nothing.
            return source.IndexOf(c, start, end - start);
        }

        /* start > end return "not found" */
        public static int IndexOf_SE(this string source, string s, int start, int end)
        {
            if (start > end) return -1;
            return source.IndexOf(s, start, end - start, StringComparison.Ordinal);
        }

        public static string Quoted(this string str)
        {
            return "\"" + str + "\"";
        }
    }
}
