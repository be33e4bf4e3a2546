using System;

namespace GaltaDor
{
    /// <summary>
    /// string.Contains(string, StringComparison) of .NET Standard 2.1, for this netstandard2.0 library.
    /// </summary>
    public static class StringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}
