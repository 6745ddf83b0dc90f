using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.UI;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinHF;

namespace Brimerix.WebPhoneClient.Handsfree
{
    /// <summary>
    /// The one window for all calls: the active call with its buttons and keypad, the held call,
    /// the connecting view with Cancel and Retry, the troubleshooter and an inline error. The
    /// buttons only raise events; the window changes when the front end sends the new call state.
    /// </summary>
    public partial class CallWindow : Window
    {
        public enum ViewMode
        {
            Connecting,
            Call,
            Troubleshooter
        }

        private readonly DispatcherTimer _durationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private Guid _instanceId;
        private PhoneCallInfo _call;
        private bool _closingWithoutHangup;

        public event Action<Guid, string> HangupClicked;
        public event Action<Guid, string, bool> HoldClicked;
        public event Action<Guid, string, bool> AudioClicked;
        public event Action<Guid, string, bool> MuteClicked;
        public event Action<Guid, string, string> KeypadClicked;
        public event Action<Guid> CancelClicked;
        public event Action<Guid> RetryClicked;

        public ViewMode CurrentViewMode { get; private set; }

        /// <summary>
        /// Opens in the connecting view.
        /// </summary>
        public CallWindow(Guid instanceId, bool allowRetry)
        {
            Initialize();
            SetConnecting(instanceId, allowRetry);
        }

        /// <summary>
        /// Opens in the call view, showing the given call.
        /// </summary>
        public CallWindow(Guid instanceId, PhoneCallInfo info)
        {
            Initialize();
            UpdateWindow(instanceId, info);
        }

        private void Initialize()
        {
            InitializeComponent();

            Title = Properties.Resources.CallWindowTitle;
            KeypadButton.Content = Properties.Resources.CallWindowKeypad;
            HangupButton.Content = Properties.Resources.CallWindowHangup;
            HeldCallStatus.Text = Properties.Resources.CallWindowStatusHeld;
            ConnectingText.Text = Properties.Resources.CallWindowConnecting;
            CancelButton.Content = Properties.Resources.CallWindowCancel;
            RetryButton.Content = Properties.Resources.CallWindowRetry;
            DismissButton.Content = Properties.Resources.CallWindowDismiss;

            _durationTimer.Tick += (sender, e) => UpdateDuration();

            ThemeChanger.ThemeChanged += UpdateTheme;
            UpdateTheme();
        }

        #region Called by CallUiManager

        /// <summary>
        /// Shows the call in the main slot and switches to the call view.
        /// </summary>
        public async Task UpdateWindow(Guid instanceId, PhoneCallInfo info)
        {
            Logger.Log($"instanceId={instanceId}, callId={info.CallId}, status={info.Status}");

            _instanceId = instanceId;
            _call = info;
            if (CurrentViewMode == ViewMode.Connecting)
            {
                SetViewMode(ViewMode.Call);
            }

            CallerName.Text = info.DisplayName;
            CallerNumber.Text = info.PhoneNumber;
            CallStatus.Text = GetStatusText(info.Status);

            MuteButton.Content = info.IsMuted ? Properties.Resources.CallWindowUnmute : Properties.Resources.CallWindowMute;
            HoldButton.Content = info.Status == PhoneCallStatus.Held ? Properties.Resources.CallWindowResume : Properties.Resources.CallWindowHold;
            HoldButton.Visibility = info.IsHoldSupported ? Visibility.Visible : Visibility.Collapsed;
            HoldButton.IsEnabled = info.Status == PhoneCallStatus.Talking || info.Status == PhoneCallStatus.Held;
            AudioButton.Content = info.AudioDevice == PhoneCallAudioDevice.RemoteDevice
                ? Properties.Resources.CallWindowAudioToPc
                : Properties.Resources.CallWindowAudioToPhone;

            UpdateDuration();
            _durationTimer.Start();

            var photo = await LoadPhotoAsync(info.PhotoPath);
            // Another update may have come in while the photo was read.
            if (_call == info)
            {
                CallerPhoto.Source = photo;
                CallerPhoto.Visibility = photo == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the held call in the second slot; null clears it.
        /// </summary>
        public Task SetHeldCall(PhoneCallInfo heldCall)
        {
            Logger.Log($"callId={heldCall?.CallId}");

            HeldCallName.Text = heldCall?.DisplayName ?? "";
            HeldCallPanel.Visibility = heldCall == null ? Visibility.Collapsed : Visibility.Visible;
            return Task.CompletedTask;
        }

        public void SetConnecting(Guid instanceId, bool allowRetry)
        {
            Logger.Log($"instanceId={instanceId}, allowRetry={allowRetry}");

            _instanceId = instanceId;
            _call = null;
            _durationTimer.Stop();
            RetryButton.Visibility = allowRetry ? Visibility.Visible : Visibility.Collapsed;
            SetViewMode(ViewMode.Connecting);
        }

        /// <summary>
        /// Shows the error over the calls until it is dismissed; show=false returns to the call.
        /// </summary>
        public void SetTroubleshooter(Guid instanceId, bool show, string title, string text)
        {
            Logger.Log($"instanceId={instanceId}, show={show}");

            TroubleshooterTitle.Text = title ?? "";
            TroubleshooterText.Text = text ?? "";
            SetViewMode(show ? ViewMode.Troubleshooter : ViewMode.Call);
        }

        /// <summary>
        /// Shows an error under the current view; an empty title and text hide it.
        /// </summary>
        public void SetError(Guid instanceId, string title, string text)
        {
            Logger.Log($"instanceId={instanceId}");

            ErrorTitle.Text = title ?? "";
            ErrorText.Text = text ?? "";
            ErrorPanel.Visibility = string.IsNullOrEmpty(title) && string.IsNullOrEmpty(text)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Closes the window without hanging up; a close by the user hangs up the shown call.
        /// </summary>
        public void CloseWithoutHangup()
        {
            _closingWithoutHangup = true;
            Close();
        }

        #endregion

        #region Window events

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_call != null)
            {
                MuteClicked?.Invoke(_instanceId, _call.CallId, !_call.IsMuted);
            }
        }

        private void HoldButton_Click(object sender, RoutedEventArgs e)
        {
            if (_call != null)
            {
                HoldClicked?.Invoke(_instanceId, _call.CallId, _call.Status != PhoneCallStatus.Held);
            }
        }

        private void AudioButton_Click(object sender, RoutedEventArgs e)
        {
            if (_call != null)
            {
                AudioClicked?.Invoke(_instanceId, _call.CallId, _call.AudioDevice != PhoneCallAudioDevice.RemoteDevice);
            }
        }

        private void KeypadButton_Click(object sender, RoutedEventArgs e)
        {
            KeypadPanel.Visibility = KeypadPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void KeypadPanel_OnDigit(object sender, string key)
        {
            if (_call != null)
            {
                KeypadClicked?.Invoke(_instanceId, _call.CallId, key);
            }
        }

        private void HangupButton_Click(object sender, RoutedEventArgs e)
        {
            if (_call != null)
            {
                HangupClicked?.Invoke(_instanceId, _call.CallId);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(_instanceId);
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            RetryClicked?.Invoke(_instanceId);
        }

        private void DismissButton_Click(object sender, RoutedEventArgs e)
        {
            SetViewMode(_call == null ? ViewMode.Connecting : ViewMode.Call);
        }

        /// <summary>
        /// A close by the user hangs up the shown call, or cancels the connection.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_closingWithoutHangup)
            {
                return;
            }

            if (_call != null)
            {
                HangupClicked?.Invoke(_instanceId, _call.CallId);
            }
            else if (CurrentViewMode == ViewMode.Connecting)
            {
                CancelClicked?.Invoke(_instanceId);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _durationTimer.Stop();
            ThemeChanger.ThemeChanged -= UpdateTheme;
        }

        #endregion

        #region Internal functions

        private void SetViewMode(ViewMode mode)
        {
            if (mode != CurrentViewMode)
            {
                // An error belongs to the view it was shown in.
                SetError(_instanceId, "", "");
            }

            CurrentViewMode = mode;
            CallView.Visibility = mode == ViewMode.Call ? Visibility.Visible : Visibility.Collapsed;
            ConnectingView.Visibility = mode == ViewMode.Connecting ? Visibility.Visible : Visibility.Collapsed;
            TroubleshooterView.Visibility = mode == ViewMode.Troubleshooter ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateDuration()
        {
            var started = _call != null && _call.StartTime != default(DateTimeOffset) &&
                (_call.Status == PhoneCallStatus.Talking || _call.Status == PhoneCallStatus.Held);
            if (!started)
            {
                CallDuration.Text = "";
                return;
            }

            var duration = DateTimeOffset.Now - _call.StartTime;
            if (duration < TimeSpan.Zero)
            {
                duration = TimeSpan.Zero;
            }
            CallDuration.Text = duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
        }

        private static string GetStatusText(PhoneCallStatus status)
        {
            switch (status)
            {
                case PhoneCallStatus.Incoming:
                    return Properties.Resources.CallWindowStatusIncoming;
                case PhoneCallStatus.Dialing:
                    return Properties.Resources.CallWindowStatusDialing;
                case PhoneCallStatus.Talking:
                    return Properties.Resources.CallWindowStatusTalking;
                case PhoneCallStatus.Held:
                    return Properties.Resources.CallWindowStatusHeld;
                case PhoneCallStatus.Ended:
                    return Properties.Resources.CallWindowStatusEnded;
                default:
                    return Properties.Resources.CallWindowStatusLost;
            }
        }

        /// <summary>
        /// Reads the caller's photo off the UI thread; null when there is none or it cannot be read.
        /// </summary>
        private static async Task<BitmapImage> LoadPhotoAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                var bytes = await Task.Run(() => File.ReadAllBytes(path));
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                Logger.Log(level_enum.Warning, $"Failed to load the caller's photo: {e.Message}");
                return null;
            }
        }

        private void UpdateTheme()
        {
            ThemeChanger.UpdateThemeForCurrentElement(this);
        }

        #endregion
    }
}
