/*
 * Substring test with a caller-chosen StringComparison; e.g. OrdinalIgnoreCase finds "abc" in
 * "xABCx".
 */
using System;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class StringExtensions
    {
        public static bool Contains(this string target, string searchTerm, StringComparison comparison)
        {
            return target.IndexOf(searchTerm, comparison) >= 0;
        }
    }
}
