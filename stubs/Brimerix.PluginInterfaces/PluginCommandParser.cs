// Stand-in for the maker's Brimerix.PluginInterfaces library: splits a launch argument that
// carries a plugin command, "<plugin>:<command>" (a protocol URI such as "<plugin>://<command>/"
// too), into the plugin's name and its command.
namespace Brimerix.PluginInterfaces
{
    public class PluginCommandParser
    {
        /// <summary>Both parts stay null when arg is no plugin command ("/normal", a path, ...).</summary>
        public PluginCommandParser(string arg)
        {
            if (string.IsNullOrWhiteSpace(arg))
            {
                return;
            }

            string text = arg.Trim().Trim('"');
            int colon = text.IndexOf(':');
            // A name of one letter would be a drive ("C:\..."), so at least two characters.
            if (colon < 2 || !IsPluginName(text.Substring(0, colon)))
            {
                return;
            }

            string value = text.Substring(colon + 1).Trim('/');
            if (value.Length == 0)
            {
                return;
            }

            PluginName = text.Substring(0, colon);
            PluginValue = value;
        }

        public string PluginName { get; }

        public string PluginValue { get; }

        /// <summary>A URI scheme: a letter, then letters, digits, '+', '-' or '.'.</summary>
        private static bool IsPluginName(string name)
        {
            if (!char.IsLetter(name[0]))
            {
                return false;
            }

            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '+' && c != '-' && c != '.')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
