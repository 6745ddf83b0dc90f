/*
 * Holds whether the UI is in foreground or background mode, and exposes the pipe's connection
 * state. Setting Mode to a different value stores it, invokes OnModeChanged with the new mode and
 * logs it; setting the same value does nothing.
 */
using Brimerix.Ipc;
using Brimerix.UiCommon;
using System;

namespace Brimerix.WebPhoneClient.UI
{
    public class FgBgModeProvider
    {
        public enum UiMode
        {
            None,
            Foreground,
            Background,
            FromForeground, // This means that we carry mode from foreground
        }

        public Action<UiMode> OnModeChanged;
        private UiMode _mode;
        private IIpcConnectableDuplexPipe _pipe;

        public UiMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnModeChanged?.Invoke(_mode);
                    Logger.Log($"Mode={_mode}");
                }
            }
        }

        /// <summary>
        /// True only for Foreground, so FromForeground and the initial None both count as not
        /// foreground.
        /// </summary>
        public bool IsForeground
        {
            get { return _mode == UiMode.Foreground; }
        }

        public bool Connected
        {
            get { return _pipe.IsConnected; }
        }

        public FgBgModeProvider(IIpcConnectableDuplexPipe pipe)
        {
            _pipe = pipe;
        }
    }
}
