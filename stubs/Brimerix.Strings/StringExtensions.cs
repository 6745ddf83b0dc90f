// Stand-in for the maker's Brimerix.Strings library: the Sanitize extension, which makes a string
// safe to compare or show: no control or invisible format characters, no outer white space.
using System.Globalization;
using System.Text;

namespace Brimerix.Strings
{
    public static class StringExtensions
    {
        /// <summary>Null gives an empty string.</summary>
        public static string Sanitize(this string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                var category = char.GetUnicodeCategory(c);
                if (category != UnicodeCategory.Control && category != UnicodeCategory.Format)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Trim();
        }
    }
}
