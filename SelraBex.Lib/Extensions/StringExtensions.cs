/*
 * Tests for a substring, ignoring case, under the invariant culture. An empty value always
 * matches, and a null source throws.
 */
using System;

namespace SelraBex.Lib.Extensions
{
    public static class StringExtensions
    {
        public static bool InvariantContains(this string source, string value)
        {
            return source.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
