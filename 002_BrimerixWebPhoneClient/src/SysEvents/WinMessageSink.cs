/*
 * Turns Windows system notifications into plain events with no arguments. Start subscribes to
 * SystemEvents for power mode, session, display and user-preference changes. It also creates a
 * hidden WPF window, registers it for console display state notifications and hooks its message
 * loop; Stop undoes each step. Sleep and wakeup therefore come from two paths: power suspend and
 * resume, and display off and on. The _hiddenWindow field doubles as the started flag.
 * _consoleDisplayOn carries state between display messages, so a wakeup is raised only after a
 * display-off sleep.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Brimerix.UiCommon;
using static Brimerix.UiCommon.Logger;

namespace Brimerix.WebPhoneClient.SysEvents
{
    public class WinMessageSink
    {
        // for powerbroadcast setting messages
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// Passed by reference to the registration call and compared with each incoming
        /// notification to pick out display state changes.
        /// </summary>
        private Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
        /// <summary>
        /// Values found in the first data byte of a console display state notification.
        /// </summary>
        private enum DisplayState : int
        {
            Off = 0x00,
            On = 0x01,
            Dimmed = 0x02
        }

        /// <summary>
        /// Managed layout of the notification payload that lParam points to. Data is a single byte,
        /// so only the first byte of the payload is read, which covers the display state values.
        /// </summary>
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// wParam value of WM_POWERBROADCAST that marks a power setting change whose details are in
        /// lParam.
        /// </summary>
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Returns a notification handle, or zero on failure, which Start logs.
        /// </summary>
        [DllImport(@"User32", SetLastError = true, EntryPoint = "RegisterPowerSettingNotification",
            CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient,
                                                                        ref Guid PowerSettingGuid,
                                                                        Int32 Flags);

        [DllImport(@"User32", EntryPoint = "UnregisterPowerSettingNotification", SetLastError = true,
                                CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        /// <summary>
        /// Handle from registration, kept so Stop can unregister it.
        /// </summary>
        private IntPtr _consoleDisplayState;
        /// <summary>
        /// Non-null from window creation in Start until Stop, so it serves as the started flag for
        /// both methods.
        /// </summary>
        private Window _hiddenWindow;
        /// <summary>
        /// The same delegate instance is kept so RemoveHook in Stop can find and remove it.
        /// </summary>
        private HwndSourceHook _msgHook;
        /// <summary>
        /// Starts true, so an On or Dimmed notification right after registration raises no wakeup;
        /// only a change from Off does.
        /// </summary>
        private bool _consoleDisplayOn = true;

        public event Action OnSleep;
        public event Action OnSessionEnd;
        public event Action OnWakeup;
        public event Action OnDisplaySettingsChanged;
        public event Action OnUserPreferenceChanged;
        public event Action OnSessionLock;
        public event Action OnSessionUnlock;

        public void Start()
        {
            LogFunction();
            // A second Start is ignored while the window exists; Stop clears the field so Start
            // can run again.
            if (_hiddenWindow != null)
            {
                Logger.Log("Already started");
                return;
            }

            // Each handler added here is removed one for one in Stop; SessionEnded and
            // SessionSwitch share one handler.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            SystemEvents.SessionEnded += SystemEvents_SessionSwitchOrEnd;
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitchOrEnd;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            // WPF - a hack to have messages sent to a window that we opened.
            // We are creating a window that "lives" in the main thread of the app.
            IntPtr peerWindowHandle;
            try
            {
                // Zero-sized, borderless, hidden and kept out of the taskbar, so it never shows to
                // the user but still owns a window handle.
                _hiddenWindow = new Window()
                {
                    Title = "PowerListenerWindow",
                    Width = 0,
                    Height = 0,
                    WindowStyle = WindowStyle.None,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Visibility = Visibility.Hidden
                };
            }
            catch (Exception e)
            {
                Logger.Log(level_enum.Error, $"couldn't create hidden window. Exception={e}");
                return;
            }

            // x+y Needed to process msgs
            _hiddenWindow.Show();
            _hiddenWindow.Hide();
            // After Show the window has a native handle, which the registration and the hook both
            // need.
            peerWindowHandle = new WindowInteropHelper(_hiddenWindow).Handle;

            // register for power/display notofications
            _consoleDisplayState = RegisterPowerSettingNotification(peerWindowHandle, ref GUID_CONSOLE_DISPLAY_STATE, DEVICE_NOTIFY_WINDOW_HANDLE);
            if (_consoleDisplayState == IntPtr.Zero)
            {
                Logger.Log(level_enum.Error, "couldn't register power settings notification for console display state event");
            }

            if (peerWindowHandle == IntPtr.Zero)
            {
                Logger.Log(level_enum.Error, "couldn't create WindowInteropHelper");
                return;
            }

            // Perform handle specific functions
            _msgHook = new HwndSourceHook(OnWin32MessageHandler);
            // The hook receives every message sent to the hidden window, including
            // WM_POWERBROADCAST.
            HwndSource.FromHwnd(peerWindowHandle).AddHook(_msgHook);
            Logger.Log("hidden window created successfully");
        }

        public void Stop()
        {
            LogFunction();
            if (_hiddenWindow == null)
            {
                Logger.Log("Already stopped");
                return;
            }

            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            SystemEvents.SessionEnded -= SystemEvents_SessionSwitchOrEnd;
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitchOrEnd;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            UnregisterPowerSettingNotification(_consoleDisplayState);

            // The handle is read again rather than stored; a zero handle means no hook could have
            // been added in Start.
            IntPtr peerWindowHandle = new WindowInteropHelper(_hiddenWindow).Handle;
            if (peerWindowHandle != IntPtr.Zero)
            {
                // handler needs to be removed - not triggered by overridden onClosing.
                HwndSource.FromHwnd(peerWindowHandle).RemoveHook(_msgHook);
            }

            _hiddenWindow.Close(); // also sets to invisible
            // Clearing the field lets a later Start build a new window and register again.
            _hiddenWindow = null;
        }

        /// <summary>
        /// Only observes messages: it never sets handled and always returns zero, so WPF keeps
        /// processing each message as usual.
        /// </summary>
        private IntPtr OnWin32MessageHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Logger.Log($"starting to process - msg={msg}, wparam={wParam}, lparam={lParam.ToInt64()}");

            // Only ArgumentException, ArgumentNullException and MissingMethodException are logged
            // and swallowed below; other exceptions leave the handler.
            try
            {
                if (msg == WM_POWERBROADCAST && (Int64)wParam == PBT_POWERSETTINGCHANGE)
                {
                    // Copies the structure out of the native buffer that lParam points to.
                    var o = Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));

                    if (o == null)
                    {
                        Logger.Log("no power structure to process");
                        return IntPtr.Zero;
                    }

                    POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)o;
                    HandlePowerBroadcastSetting(ps);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is ArgumentNullException || e is MissingMethodException)
            {
                Logger.Log($"Exception during processing event, exception: {e}");
            }

            return IntPtr.Zero;
        }

        private void HandlePowerBroadcastSetting(POWERBROADCAST_SETTING ps)
        {
            Logger.Log($"PowerSetting = {ps.PowerSetting}");

            if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE)
            {
                Logger.Log($"console display state changed to {(DisplayState)ps.Data}");
                var displaystate = (DisplayState)ps.Data;

                // Example: Off sets the flag false and raises OnSleep; a following Dimmed sets it
                // true and raises OnWakeup; a further On then raises nothing. A repeated Off
                // raises OnSleep again.
                switch (displaystate)
                {
                    case DisplayState.Off:
                        _consoleDisplayOn = false;
                        OnSleep?.Invoke();
                        Logger.Log("Fired sleep event");
                        break;

                    case DisplayState.Dimmed:
                    case DisplayState.On:
                        if (!_consoleDisplayOn)
                        {
                            _consoleDisplayOn = true;
                            OnWakeup?.Invoke();
                            Logger.Log("Fired wakeup event");
                        }

                        break;
                    // Other data values are ignored and leave the flag unchanged.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only Suspend and Resume map to events; other power modes, such as StatusChange, are only
        /// logged.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object s, PowerModeChangedEventArgs e)
        {
            Logger.Log("Power mode change to: " + Enum.GetName(typeof(PowerModes), e.Mode));

            if (PowerModes.Suspend == e.Mode)
            {
                OnSleep?.Invoke();
            }
            else if (PowerModes.Resume == e.Mode)
            {
                OnWakeup?.Invoke();
            }
        }

        /// <summary>
        /// Handles both SessionEnded and SessionSwitch, so the argument is typed as object and
        /// tested against each event-args type; reasonStr stays empty for any other type.
        /// </summary>
        private void SystemEvents_SessionSwitchOrEnd(object sender, object e)
        {
            string reasonStr = "";
            if (e is SessionSwitchEventArgs)
            {
                reasonStr = Enum.GetName(typeof(SessionSwitchReason), ((SessionSwitchEventArgs)e).Reason);
            }
            else if (e is SessionEndedEventArgs)
            {
                reasonStr = Enum.GetName(typeof(SessionEndReasons), ((SessionEndedEventArgs)e).Reason);
            }

            Logger.Log($"Session state change ({e.GetType()}) - reason={reasonStr}");

            // Note: this cannot raise an event due to Win10 security issue:
            // https://docs.microsoft.com/en-us/windows/win32/dxtecharts/session-changes
            // https://docs.microsoft.com/en-us/windows/win32/termserv/wm-wtssession-change

            // Raising a sleep event at this point does not work since we'll be logged off by the time we process it.
            // Main idea is to note that we currently trigger our own logoff if we can programmably detect we DC from user, so if we go here it means we have already DC.
            // Another strategy is to trigger our logff upon this event, however by then we will be frozen already by the uderlying OS so we will not be able to sign our termination.
            if (e is SessionEndedEventArgs || ((SessionSwitchEventArgs)e).Reason == SessionSwitchReason.ConsoleDisconnect)
            {
                // A logoff can reach OnSessionEnd twice, once from SessionEnding and again here
                // from SessionEnded.
                Logger.Log("Session state change - invoking OnSessionEnd");
                OnSessionEnd?.Invoke();
            }
            else if (e is SessionSwitchEventArgs && ((SessionSwitchEventArgs)e).Reason == SessionSwitchReason.ConsoleConnect)
            {
                // Reconnecting to the console is reported as a wakeup, the counterpart of a
                // console disconnect ending the session.
                Logger.Log("Session state change - simulating wakeup due to session switch");
                OnWakeup?.Invoke();
            }
            else if (((SessionSwitchEventArgs)e).Reason == SessionSwitchReason.SessionLock)
            {
                // Lock and unlock are forwarded; other switch reasons, such as a remote connect,
                // are only logged.
                OnSessionLock?.Invoke();
            }
            else if (((SessionSwitchEventArgs)e).Reason == SessionSwitchReason.SessionUnlock)
            {
                OnSessionUnlock?.Invoke();
            }
        }

        /// <summary>
        /// SessionEnding is raised before SessionEnded, so subscribers hear of a logoff or shutdown
        /// early.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Logger.Log($"invoking OnSessionEnd. reason={e.Reason}");

            OnSessionEnd?.Invoke();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Log("invoking OnDisplaySettingsChanged");

            OnDisplaySettingsChanged?.Invoke();
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            Logger.Log($"category={e.Category}");

            // Of all user preference categories, only General changes are forwarded.
            if (e.Category == UserPreferenceCategory.General)
            {
                OnUserPreferenceChanged?.Invoke();
            }
        }
    }
}
