// Stand-in for the maker's Brimerix.Os library: starting the packaged front end, by its app id or
// by a protocol URI (handed to FrontEnd.PackagedFrontEnd, which plays the front end), and the
// time the machine booted.
using System;
using System.Diagnostics;
using FrontEnd;

namespace Brimerix.Os
{
    public static class OsUtils
    {
        /// <summary>Activates the app "PackageFamilyName!AppId" with the given arguments.</summary>
        public static void LaunchUwpApp(string applicationUserModelId, string args)
        {
            PackagedFrontEnd.Launch(applicationUserModelId, args);
        }

        /// <summary>Starts the app that handles the URI's protocol.</summary>
        public static void CreateProcessWithProtocol(string uri)
        {
            PackagedFrontEnd.Launch(uri, null);
        }

        /// <summary>The machine's boot time, from the monotonic clock that starts at boot.</summary>
        public static DateTime GetBootTime()
        {
            var sinceBoot = TimeSpan.FromSeconds(Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency);
            return DateTime.Now - sinceBoot;
        }
    }
}
