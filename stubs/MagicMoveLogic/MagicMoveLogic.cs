// Stand-in for the maker's MagicMoveLogic library: the transfer window's manager (the window is a
// plain stand-in that keeps whether it is open), and the verifier and handler of the MagicMove
// plugin commands given to this program as launch arguments.
using System;
using System.Diagnostics;
using FrontEnd;
using MagicMove;

namespace MagicMoveLogic
{
    /// <summary>Owns the transfer window, which the gallery plugin drives.</summary>
    public class MagicMoveUiManager
    {
        private readonly IGalleryPlugin _plugin;
        private readonly object _lock = new object();
        private bool _isOpen;

        public MagicMoveUiManager(IGalleryPlugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>Opens the window, or brings it up when open; origin says what asked for it.</summary>
        public void ShowUI(string origin)
        {
            bool opened;
            lock (_lock)
            {
                opened = !_isOpen;
                _isOpen = true;
            }

            Trace.WriteLine($"MagicMove window shown, origin={origin}, newly opened={opened}");
            if (opened)
            {
                // The window tells its host once it is up.
                _plugin.NotifyUIOpened();
            }
        }

        public bool IsMagicMoveUiOpen()
        {
            lock (_lock)
            {
                return _isOpen;
            }
        }

        /// <summary>Closes the window if it is open.</summary>
        public void Stop()
        {
            lock (_lock)
            {
                _isOpen = false;
            }
        }
    }

    /// <summary>Accepts only the MagicMove plugin's own commands.</summary>
    public class MagicMoveCommandVerifier
    {
        private const string PLUGIN_NAME = "magicmove";

        private static readonly string[] Commands = { "open", "gesture", "shortcut" };

        /// <summary>The protocol URI that starts the front end straight into MagicMove.</summary>
        public readonly string PLUGIN_MAGICMOVE_URI = PLUGIN_NAME + "://open";

        /// <summary>Case-insensitive; null parts never verify.</summary>
        public bool Verify(string pluginName, string pluginValue)
        {
            if (!string.Equals(pluginName, PLUGIN_NAME, StringComparison.OrdinalIgnoreCase) || pluginValue == null)
            {
                return false;
            }

            return Array.Exists(Commands, c => string.Equals(c, pluginValue, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Runs a verified MagicMove command (a gesture or a shortcut).</summary>
    public class MagicMoveCommandHandler
    {
        private readonly MagicMoveUiManager _uiManager;
        private readonly MagicMoveCommandVerifier _verifier;

        public MagicMoveCommandHandler(MagicMoveUiManager uiManager, MagicMoveCommandVerifier verifier)
        {
            _uiManager = uiManager;
            _verifier = verifier;
        }

        /// <summary>
        /// With the front end in the foreground and connected (forceUi), the window opens here;
        /// otherwise the front end is started into MagicMove by its protocol URI.
        /// </summary>
        public void Handle(string uwpProcessName, bool forceUi)
        {
            if (forceUi)
            {
                _uiManager.ShowUI("command");
                return;
            }

            Trace.WriteLine($"MagicMove command: starting {uwpProcessName} with {_verifier.PLUGIN_MAGICMOVE_URI}");
            PackagedFrontEnd.Launch(_verifier.PLUGIN_MAGICMOVE_URI, null);
        }
    }
}
