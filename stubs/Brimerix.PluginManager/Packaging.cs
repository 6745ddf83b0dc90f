// Stand-in for the maker's Brimerix.PluginManager library: how the front end's package was
// deployed. A store (Windows app) deployment runs from Windows' WindowsApps folder; a development
// deployment runs from where it was built.
using System;

namespace Brimerix.PluginManager
{
    public static class Packaging
    {
        public static class Deployed
        {
            public static bool ToWindowsApp { get; } =
                AppDomain.CurrentDomain.BaseDirectory.IndexOf(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
