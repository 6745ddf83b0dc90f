/*
 * Links the tray icon to the UI process over an IPC pipe and to foreground/background mode
 * changes. A tray click either launches the UI or sends a Do Not Disturb command. When the pipe
 * connects, an "init" command is sent; when it disconnects, the Do Not Disturb item is disabled.
 * "TrayIcon" messages set the notification count or the Do Not Disturb check, or clear the count
 * when no device is active. Moving to background clears the count and schedules the still-running
 * balloon.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.UI;
using ValueSet = Windows.Foundation.Collections.ValueSet;

namespace Brimerix.WebPhoneClient.TrayIcon
{
    public class TrayIconMediator : ITrayIconMediator
    {
        private TrayIconManager _trayIcon;
        private IIpcConnectableDuplexPipe _pipe;
        /// <summary>
        /// Only OnForegroundModeChanged sets this, so it stays false until the first mode change,
        /// even if the provider already reports foreground.
        /// </summary>
        private bool _fgMode=false;

        /// <summary>
        /// If the UI is not foreground at construction, the count starts at -1.
        /// </summary>
        public TrayIconMediator(IIpcConnectableDuplexPipe pipe, TrayIconManager trayIcon, FgBgModeProvider modeProvider)
        {
            _trayIcon = trayIcon;
            _trayIcon.OpenUiClickedEvent += TrayIcon_OpenUiClickedEvent;
            _trayIcon.DoNotDisturbClickedEvent += TrayIcon_DoNotDisturbClickedEvent;

            _pipe = pipe;
            _pipe.ConnectionStateChanged += OnConnectionStateChanged;
            _pipe.MessageReceived += OnMessageReceived;

            // listen to fg/bg mode     
            modeProvider.OnModeChanged += OnForegroundModeChanged;
            // reset notification counter if we are not in fg
            if (modeProvider.IsForeground==false)
                ResetNotificationCount();
        }

        public void Start()
        {
            _trayIcon.Start();
        }

        public void Stop()
        {
            _trayIcon.Stop();
        }

        // from UI
        private void OnForegroundModeChanged(FgBgModeProvider.UiMode mode)
        {
            Logger.Log($"Mode is {mode}");
            _fgMode = mode == FgBgModeProvider.UiMode.Foreground;
            // The manager waits 500 ms and skips the balloon if CancelAppStillRunningBalloon runs
            // first; the balloon shows at most once per process.
            if (mode == FgBgModeProvider.UiMode.Background)
            {
                ResetNotificationCount();
                _trayIcon.ShowAppStillRunningBalloon(500);
            }
        }

        private void ResetNotificationCount()
        {
            // In TrayIconManager, -1 falls into the count < 0 case, which shows the
            // no-notifications icon and a tooltip without a count.
            _trayIcon.UpdateNotificationCount(-1);
        }

        // from UI           
        private void TrayIcon_OpenUiClickedEvent()
        {
            Logger.LogFunction();
            UwpProcessController.CreateProcess(null);
        }

        // from UI
        private async void TrayIcon_DoNotDisturbClickedEvent(bool enable)
        {
            // The manager has already disabled the item and passes the opposite of its current
            // check. The value travels as the string "true" or "false", and the item stays
            // disabled until a DoNotDisturb or ActiveDevice message re-enables it.
            ValueSet message = new ValueSet
            {
                { "class", "TrayIcon" },
                { "command", "DoNotDisturb" },
                { "enable", (enable == true) ? "true" : "false" }
            };

            await _pipe.SendMessageSafe(message);
        }

        private void OnConnectionStateChanged(bool connected)
        {
            Logger.Log($"Connect = {connected}");

            if (connected)
            {
                OnPipeConnected();
            }
            else
            {
                OnPipeDisconnected();
            }
        }

        private async void OnPipeConnected()
        {
          // A connection made while in foreground cancels any balloon still inside its 500 ms
          // delay.
          if (_fgMode == true)
                 _trayIcon.CancelAppStillRunningBalloon();
            
            
            ValueSet message = new ValueSet
            {
                { "class", "TrayIcon" },
                { "command", "init" }
            };
            await _pipe.SendMessageSafe(message);
        }

        private void OnPipeDisconnected()
        {          
            // Disabled so that a click cannot send a toggle while no UI process is connected.
            _trayIcon.EnableSettingsMenuItems(false);
        }

        private void OnMessageReceived(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.Keys.Contains("class") || message["class"] as string != "TrayIcon")
            {
                return;
            }

            // The keys are checked in this order, and only the first one present is handled. For
            // example, "3" gives the multi-count tooltip, "1" the single-notification text and "0"
            // the no-notifications text.
            if (message.Keys.Contains("NotificationCount"))
            {
                string notificationCounthAsStr = (string)message["NotificationCount"];

                Logger.Log("NotificationCount is " + notificationCounthAsStr);

                if (int.TryParse(notificationCounthAsStr, out int notificationCount))
                {
                    _trayIcon.UpdateNotificationCount(notificationCount);
                }
                else
                {
                    Logger.Log(level_enum.Error, "Cannot parse NotificationCount");
                }
            }
            else if (message.Keys.Contains("DoNotDisturb"))
            {
                string doNotDisturbAsStr = (string)message["DoNotDisturb"];

                Logger.Log("DoNotDisturb is " + doNotDisturbAsStr);

                // bool.TryParse accepts "true" or "false" in any letter case. If parsing fails,
                // the check keeps its old value, but the item is still enabled below.
                if (bool.TryParse(doNotDisturbAsStr, out bool doNotDisturb))
                {
                    _trayIcon.SetDoNotDisturb(doNotDisturb);
                }
                else
                {
                    Logger.Log(level_enum.Error, "Cannot parse DoNotDisturb");
                }

                // setting menu item enabled/disabled
                _trayIcon.EnableSettingsMenuItems(true);
            }
            else if (message.Keys.Contains("ActiveDevice"))
            {
                string activeDeviceAsStr = (string)message["ActiveDevice"];

                Logger.Log("ActiveDevice is " + activeDeviceAsStr);

                // Only false clears the count to -1; true leaves the count unchanged, and the item
                // is enabled in every case.
                if (bool.TryParse(activeDeviceAsStr, out bool activeDevice))
                {
                    if (!activeDevice)
                        _trayIcon.UpdateNotificationCount(-1);
                }
                else
                {
                    Logger.Log(level_enum.Error, "Cannot parse ActiveDevice");
                }

                // setting menu item enabled/disabled
                _trayIcon.EnableSettingsMenuItems(true);
            }
        }
    }
}
