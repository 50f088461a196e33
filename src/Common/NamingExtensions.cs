/*
 * Reduces a title to a key for loose comparison: lowercased, compatibility-decomposed, stripped of
 * modifier and combining marks and some punctuation, with separator punctuation turned into single
 * spaces.
 */
using System.Text;

namespace Tvdb.Common
{
    internal static class NamingExtensions
    {
        private const string Remove = "\"'!`?";
        private const string Spacers = "/,.:;\\(){}[]+-_=–*";

        /// <summary>
        /// Null passes through as null; any other string goes through GetComparableName.
        /// </summary>
        internal static string AsComparableName(this string name)
        {
            if (name == null)
            {
                return null;
            }

            return GetComparableName(name);
        }

        /// <summary>
        /// For example, "Café: Bar!" lowercases to "café: bar!", FormKD splits é into e plus a
        /// combining accent that is then dropped, ":" becomes a space and "!" is removed, giving
        /// "cafe  bar" and finally "cafe bar".
        /// </summary>
        internal static string GetComparableName(string name)
        {
            name = name.ToLower();
            name = name.Normalize(NormalizationForm.FormKD);
            var sb = new StringBuilder();
            foreach (char c in name)
            {
                if (c >= 0x2B0 && c <= 0x0333)
                {
                    // skip char modifier and diacritics 
                }
                else if (Remove.IndexOf(c) > -1)
                {
                    // skip chars we are removing
                }
                else if (Spacers.IndexOf(c) > -1)
                {
                    sb.Append(" ");
                }
                else
                {
                    sb.Append(c);
                }
            }
            name = sb.ToString();
            string prevName;
            // Repeats until the length stops changing, so a run of spaces of any length collapses
            // to one.
            do
            {
                prevName = name;
                name = name.Replace("  ", " ");
            } while (name.Length != prevName.Length);
            return name.Trim();
        }
    }
}
