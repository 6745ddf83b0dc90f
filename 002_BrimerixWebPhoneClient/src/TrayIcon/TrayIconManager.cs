using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.Properties;
using Brimerix.WebPhoneClient.UI;
using ContextMenu = System.Windows.Forms.ContextMenu;
using Resources = Brimerix.WebPhoneClient.Properties.Resources;

namespace Brimerix.WebPhoneClient.TrayIcon
{
    /// <summary>
    /// Owns the tray icon, its menu and the one-time balloon. Clicks are raised as events and never
    /// handled here. Start must run before any icon or tooltip change shows.
    /// </summary>
    public sealed class TrayIconManager
    {
        private bool _started;
        /// <summary>
        /// A negative count means "no count known". It shows the plain icon with no count in the
        /// tooltip, unlike 0, which adds the "no notifications" text.
        /// </summary>
        private int _notifcationCount = -1;
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Created eagerly so EnableSettingsMenuItems and SetDoNotDisturb can run before Start
        /// without a null check. Do Not Disturb stays unchecked and disabled until the UI process
        /// reports its state over the pipe, so a click cannot send a toggle from an unknown state.
        /// </summary>
        private MenuItem _menuItemDoNotDisturb = new MenuItem() { Checked = false, Enabled = false };
        private TrayIconDebugMenu _debugMenu;
        private Icon _notifyIconNoNotifications;
        private Icon _notifyIconNotifications;
        /// <summary>
        /// Static, so the balloon is shown at most once per process, even if another manager
        /// instance is created.
        /// </summary>
        private static bool _notifyIconBalloonShown;
        /// <summary>
        /// Starts uncompleted so CancelAppStillRunningBalloon has a target before any balloon has
        /// been scheduled.
        /// </summary>
        private TaskCompletionSource<bool> _balloonCancelTask = new TaskCompletionSource<bool>();

        internal event Action OpenUiClickedEvent;
        internal event Action QuitClickedEvent;
        internal event Action<bool> DoNotDisturbClickedEvent;

        public TrayIconManager()
        {
            // and load the 2 icons
            _notifyIconNoNotifications = new Icon(System.Windows.Application.GetResourceStream(new Uri("/WebPhoneClient;component/Images/trayicon_online.ico", UriKind.RelativeOrAbsolute)).Stream);
            _notifyIconNotifications = new Icon(System.Windows.Application.GetResourceStream(new Uri("/WebPhoneClient;component/Images/trayicon_online_notifications.ico", UriKind.RelativeOrAbsolute)).Stream);
        }

        internal void Start()
        {
            Logger.LogFunction();

            if (_started)
            {
                Logger.Log("Already started");
                return;
            }

            // Subscribed once, guarded by _started, and removed in Stop.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            InitSystemTrayIcon();
            // Applies the current count at once, since counts received before Start were stored
            // but not shown.
            UpdateTrayIconAndTooltip();
            _started = true;
        }

        internal void Stop()
        {
            if (_started)
            {
                // Hiding before Dispose takes the icon out of the tray straight away rather than
                // leaving it until the mouse passes over it.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            }

            _started = false;
        }

        internal void EnableSettingsMenuItems(bool enable)
        {
            Logger.Log($"enable={enable}");
            _menuItemDoNotDisturb.Enabled = enable;
        }

        private void InitSystemTrayIcon()
        {
            Logger.LogFunction();

            var menuItemOpen = new MenuItem()
            {
                Text = Resources.MenuOpen,
                DefaultItem = true
            };
            menuItemOpen.Click += OpenItemClick;

            var menuItemDash = new MenuItem()
            {
                Text = "-"
            };

            _menuItemDoNotDisturb.Text = Resources.MenuDoNotDisturb;
            _menuItemDoNotDisturb.Click += DoNotDisturbClick;

            var menuItemQuit = new MenuItem()
            {
                Text = Resources.MenuQuit
            };
            menuItemQuit.Click += QuitItemClick;

            ContextMenu contextMenu = new ContextMenu();
            // Order sets the menu layout. "-" renders as a separator, so the dash item must stay
            // between Do Not Disturb and Quit.
            contextMenu.MenuItems.AddRange(new MenuItem[] { menuItemOpen, _menuItemDoNotDisturb, menuItemDash, menuItemQuit });
            if (Resources._Language_Direction_ == "rtl")
            {
                contextMenu.RightToLeft = RightToLeft.Yes;
            }

            _notifyIcon = new NotifyIcon();
            _notifyIcon.Visible = true;
            _notifyIcon.ContextMenu = contextMenu;
            _notifyIcon.Click += IconClick;
        }

        private void UpdateTrayIconAndTooltip()
        {
            Logger.LogFunction();

            if (_notifyIcon == null)
            {
                Logger.Log(level_enum.Warning, "UpdateTrayIconAndTooltip - icon is null, aborting");
                return;
            }

            string text = "Intel® Unison™";

            // Example: a count of 3 gives "Intel® Unison™: " followed by the formatted plural
            // text, with the notifications icon.
            switch (_notifcationCount)
            {
                case int count when count < 0:
                    {
                        _notifyIcon.Icon = _notifyIconNoNotifications;
                        break;
                    }
                case 0:
                    {
                        // There's no point changing the icon based on the high contrast setting since there's no way to distinguish in the tray
                        text += ": " + Resources.TrayIconTooltipNoNotifications;
                        _notifyIcon.Icon = _notifyIconNoNotifications;
                        break;
                    }
                case 1:
                    {
                        // There's no point changing the icon based on the high contrast setting since there's no way to distinguish in the tray
                        text += ": " + Resources.TrayIconTooltipOneNotification;
                        _notifyIcon.Icon = _notifyIconNotifications;
                        break;
                    }
                default:
                    {
                        // There's no point changing the icon based on the high contrast setting since there's no way to distinguish in the tray
                        text += ": " + string.Format(Resources.TrayIconTooltipNotifications, _notifcationCount);
                        _notifyIcon.Icon = _notifyIconNotifications;
                        break;
                    }
            }

            _notifyIcon.Text = text;
        }

        internal void CancelAppStillRunningBalloon()
        {
            Logger.LogFunction();

            // Completing with true makes a pending ShowAppStillRunningBalloon return without
            // showing. With no pending delay this has no effect.
            _balloonCancelTask?.TrySetResult(true);
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it, and any exception is raised on the
        /// synchronization context. A period of 0 or less shows the balloon at once.
        /// </summary>
        internal async void ShowAppStillRunningBalloon(int delayCancellablePeriod = 0)
        {
            Logger.LogFunction();

            if (delayCancellablePeriod > 0)
            {
                // Completes any earlier waiting call so that call stops waiting. It also gets a
                // completed task back from WhenAny and returns without showing, which leaves only
                // the newest request pending.
                _balloonCancelTask?.TrySetResult(false);
                // Replaced before awaiting so a cancel during this delay reaches this request's
                // task.
                _balloonCancelTask = new TaskCompletionSource<bool>();

                var cancelTask = _balloonCancelTask.Task;
                // Example: with 500 ms, a pipe connect inside 500 ms cancels the balloon.
                // Otherwise the delay wins and the balloon is shown.
                if (await Task.WhenAny(cancelTask, Task.Delay(delayCancellablePeriod)) == cancelTask)
                {
                    Logger.Log("Balloon cancelled");
                    return;
                }
            }

            ShowNotifyIconBalloon(2000, string.Format(Resources.TrayIconBalloonTitle, "Intel® Unison™"), string.Format(Resources.TrayIconBalloonText, "Intel® Unison™"), ToolTipIcon.None);
        }

        internal void UpdateNotificationCount(int count)
        {
            _notifcationCount = count;
            UpdateTrayIconAndTooltip();
        }

        internal void SetDoNotDisturb(bool enabled)
        {
            Logger.Log($"DoNotDisturb is {enabled}");
            _menuItemDoNotDisturb.Checked = enabled;
            // Re-enables the item that DoNotDisturbClick disabled while the toggle was in flight.
            _menuItemDoNotDisturb.Enabled = true;
        }

        /// <summary>
        /// HACK: ShowBalloonTip can succesfully display only once per process lifetime, even if it has been replaced recently. We only show it once and never hide it.
        /// We use all default settings, including the balloon's timeout.
        /// Ref: https://msdn.microsoft.com/en-us/library/system.windows.forms.notifyicon.balloontiptext(v=vs.110).aspx
        /// Note that the timeout value must be between 10 and 30 sec. We pass 2000 here (reserved for future) but it is overridden by the OS according to its settings.
        /// </summary>
        private void ShowNotifyIconBalloon(int timeout, string title, string text, ToolTipIcon icon)
        {
            if (!_notifyIconBalloonShown)
            {
                // The shown flag is set only when the icon exists, so a call before Start does not
                // use up the single showing.
                if (_notifyIcon != null)
                {
                    // The handler is attached only once, together with the single balloon, so a
                    // click on the balloon fires OpenUiClickedEvent once.
                    _notifyIcon.BalloonTipClicked += (object sender, EventArgs e) =>
                    {
                        Logger.Log("Balloon clicked");
                        OpenUiClickedEvent?.Invoke();
                    };

                    Logger.Log($"Showing balloon for {timeout}");
                    _notifyIcon.ShowBalloonTip(timeout, title, text, icon);
                    _notifyIconBalloonShown = true;
                }
            }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            Logger.Log($"Category={e.Category}");

            // The icons are the same in high contrast, so this only refreshes the current state.
            if (e.Category == UserPreferenceCategory.Accessibility)
            {
                UpdateTrayIconAndTooltip();
            }
        }

        private void IconClick(object sender, EventArgs e)
        {
            // Right clicks are excluded so that opening the context menu does not also open the
            // UI.
            if (e is MouseEventArgs args && args.Button == MouseButtons.Left)
            {
                Logger.Log("Icon clicked");
                OpenUiClickedEvent?.Invoke();
            }
        }

        private void OpenItemClick(object sender, EventArgs e)
        {
            Logger.Log("Open menu item clicked");
            OpenUiClickedEvent?.Invoke();
        }

        private void QuitItemClick(object sender, EventArgs e)
        {
            Logger.Log("Quit menu item clicked");
            // Hidden before the event so the icon leaves the tray even if the quit handler tears
            // down the process.
            _notifyIcon.Visible = false;
            QuitClickedEvent?.Invoke();
        }

        private void DoNotDisturbClick(object sender, EventArgs e)
        {
            Logger.Log($"Checked is now {_menuItemDoNotDisturb.Checked} and should be changed");
            // Disabled until SetDoNotDisturb confirms, which blocks repeated toggles. The
            // checkmark is not changed here; it waits for the reply.
            _menuItemDoNotDisturb.Enabled = false;
            // Sends the requested new state, which is the inverse of the current checkmark.
            DoNotDisturbClickedEvent?.Invoke(!_menuItemDoNotDisturb.Checked);
        }
    }
}
