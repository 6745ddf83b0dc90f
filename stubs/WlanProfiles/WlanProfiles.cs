// Stand-in for the maker's WlanProfiles library over Windows' WLAN profiles (WLAN AutoConfig).
// There is no WLAN service here, so the profiles are held in memory, keyed by SSID.
using System.Collections.Concurrent;

namespace WlanProfiles
{
    public static class WlanProfiles
    {
        // SSID -> whether the profile connects automatically.
        private static readonly ConcurrentDictionary<string, bool> _profiles = new ConcurrentDictionary<string, bool>();

        /// <summary>Adds or replaces the profile of the network ssid.</summary>
        public static void SetProfile(string ssid, bool autoConnect)
        {
            _profiles[ssid] = autoConnect;
        }

        public static bool IsProfileExists(string ssid)
        {
            return ssid != null && _profiles.ContainsKey(ssid);
        }

        public static bool IsAutoConnect(string ssid)
        {
            return ssid != null && _profiles.TryGetValue(ssid, out bool autoConnect) && autoConnect;
        }
    }
}
