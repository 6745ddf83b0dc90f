/*
 * Turns a version string into its dot-separated numbers by taking the leading run of digits and
 * dots, e.g. "1.2.3-beta" gives 1, 2, 3. Null, empty text, dots alone, or a string that starts
 * with anything else give a single 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// Parse a .NET standard vesion/revision string: xx[.xx[.xx[.xx]]*]
    /// </summary>
    public class VersionParser : IVersionParser
    {
        public List<int> Parse(string version)
        {
            Regex r = new Regex(@"(^[0-9.]+).*$");
            Match match = r.Match(version ?? "");
            if (!match.Success)
            {
                return new List<int> { 0 };
            }

            var numbers = match.Groups[1].Value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length == 0)
            {
                return new List<int> { 0 };
            }

            return numbers.Select(int.Parse).ToList();
        }
    }
}
