// Stand-in for the maker's MagicMove.Services library: the feature's switches as the front end
// sets them, and its analytics service (which is not rebuilt: taps are only traced).
using System.Diagnostics;

namespace MagicMove.Services
{
    public static class SettingsService
    {
        private static volatile bool _isKeyAllowed;
        private static volatile bool _isTapAllowed;
        private static volatile EOLStatus _eolStatus;

        /// <summary>Whether the keyboard shortcut may open the transfer window.</summary>
        public static bool IsKeyAllowed
        {
            get { return _isKeyAllowed; }
            set { _isKeyAllowed = value; }
        }

        /// <summary>Whether a tap on the device may open the transfer window.</summary>
        public static bool IsTapAllowed
        {
            get { return _isTapAllowed; }
            set { _isTapAllowed = value; }
        }

        public static EOLStatus EOLStatus
        {
            get { return _eolStatus; }
            set { _eolStatus = value; }
        }
    }

    public class Analytics
    {
        public static Analytics Instance { get; } = new Analytics();

        public void TapActivated()
        {
            Trace.WriteLine("MagicMove analytics: tap activated");
        }
    }
}
