using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Brimerix.UiCommon
{
    public class StringUtils
    {
        public static string EmptyIfNull(string str)
        {
            // Both null and empty return "".
            return (!String.IsNullOrEmpty(str)) ? str : "";
        }

        public static string RemoveExcessiveLineBreaks(string text)
        {
            string excessiveLineBreaks = "\n\n\n";
            string lineBreak = "\n\n";
            // One Replace pass is not enough: "\n\n\n\n" becomes "\n\n\n". The loop runs until no
            // run longer than two remains. "\r\n" breaks are not affected.
            while (text.Contains(excessiveLineBreaks))
            {
                text = text.Replace(excessiveLineBreaks, lineBreak);
            }
            return text;
        }

        public static string GetLastLines(int linesCount, string str)
        {
            StringBuilder lines= new StringBuilder();
            // Splitting on '\n' leaves any '\r' on the lines, and a trailing '\n' adds an empty
            // last line that counts. Example: "a\nb\n" with 1 returns "".
            str.Split('\n').Reverse().Take(linesCount).Reverse().ToList()
                .ForEach(line => lines.AppendLine(line));
            return lines.ToString().TrimEnd('\r', '\n');
        }
        
        public static string GetFirstLines(int linesCount, string str)
        {
            StringBuilder lines = new StringBuilder();
            str.Split('\n').Take(linesCount).ToList()
                .ForEach(line => lines.AppendLine(line));
            return lines.ToString().TrimEnd('\r', '\n');
        }


        /// <summary>
        /// GetInitialsForName return initilas of full name. e.g. "LAST First" => "LF", "LAST First-second" => "LF", "LAST FIRST TITLE" => "LT", "First Last" => "FL"
        /// 
        /// Support differect languages and rtl. will return empty string if no letter found. 
        /// e.g. "," => "", ". " => ""
        /// 
        /// Supporter forms:
        ///    First Last
        ///    First Middle Middle Last1 Last2
        ///    First Middle Middle(Only first) ...
        ///    Name with - should treat the part of name as single one.
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public static string GetInitialsForName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return "";
            }

            fullName = fullName.ToUpper(); // to avoid problem of case, we still need to show the initials in the case of display name but in upper self
            // Matches a letter at the start or after a space, so "First-second" gives only F.
            MatchCollection matches = Regex.Matches(fullName, @"(?<= |^)(\p{L})");

            if (matches.Count == 0)
            {
                return "";
            }

            if (matches.Count == 1)
            {
                return matches[0].Value;
            }

            // First and last initial. Example: "LAST FIRST TITLE" gives "LT".
            return matches[0].Value + matches[matches.Count - 1].Value;
        }

        /// <summary>
        /// Gets build version with condenced 3rd number (2.p.n[>0]) instead of ....
        /// </summary>
        /// <returns></returns>
        public static string GetFullVersion()
        {
            // Keeps the third part if it is nonzero, otherwise the fourth. Example: "10.12.0.5237"
            // gives "10.12.5237".
            string[] versionParts = "10.12.0.5237".Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (versionParts.Length != 4)
            {
                return "10.12.0.5237";
            }

            string p = "";
            if (versionParts[2] != "0")
            {
                p = versionParts[2];
            }
            else if (versionParts[3] != "0")
            {
                p = versionParts[3];
            }

            return string.Format("{0}.{1}.{2}", versionParts[0], versionParts[1], p);
        }
    }
}
