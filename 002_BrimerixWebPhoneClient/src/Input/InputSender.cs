/*
 * Forwards PC mouse and keyboard input to a remote device through a HID report provider. Start
 * creates the provider and an optional keep-alive timer. StartSendingMouse and
 * StartSendingKeyboard then subscribe handlers to the capturer's events and set the hooks'
 * BlockInput flags. For the mouse, they also lock and hide the PC cursor. Each forwarded event
 * restarts the timer, and when it elapses, a one-pixel move out and back is sent. The position
 * along the shared edge is tracked in both directions, so the pointer is placed relative to where
 * it last crossed: on the device when forwarding starts, on the PC when it stops.
 */
namespace Brimerix.WebPhoneClient.Input
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Timers;
    using Brimerix.InputWrapper;
    using Brimerix.Swig.input;
    using Brimerix.UiCommon;
    using Brimerix.Win32;
    using Brimerix.Win32.Hooks;

    /// <summary>
    /// Sends mouse/keyboard events to remote device
    /// </summary>
    public class InputSender : IInputSender
    {
        // 3 lines as default in windows:
        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms997498.aspx
        private readonly uint _scrollLines = 3;
        private readonly IInputCapturer _capturer;
        private readonly IRemoteDeviceEntities _deviceEntities;
        private readonly ICursorHandler _cursorHandler;
        private readonly IMouseHook _mouseHook;
        private readonly IKeyboardHook _keyboardHook;
        private readonly CursorAdjuster _cursorAdjuster;
        /// <summary>
        /// Null until Start succeeds and again after Stop; StartSendingMouse and
        /// StartSendingKeyboard return false while it is null.
        /// </summary>
        private IHIDReportProvider _reportProvider;
        /// <summary>
        /// Created only when Start gets a positive timeout, so every use goes through a null check.
        /// </summary>
        private Timer _wakeupTimer;
        /// <summary>
        /// These flags guard the register and unregister calls, so a repeated start or stop of the
        /// same kind returns early instead of adding or removing handlers again.
        /// </summary>
        private bool _sendingMouse = false;
        private bool _sendingKeyboard = false;

        /// <summary>
        /// Position along the edge where the pointer last came back from the device; set by
        /// StopSendingMouse and reset to 0 by Stop.
        /// </summary>
        private int _lastMouseFromDeviceCoordinate = 0;
        /// <summary>
        /// Latest PC pointer position along the edge, updated from PcMousePosChanged even while
        /// nothing is being forwarded.
        /// </summary>
        private int _lastMouseToDeviceCoordinate = 0;

        /// <summary>
        /// Set from isIos in Start; it flips the sign of every forwarded scroll step.
        /// </summary>
        private bool _reverseScroll = false;

        private int _wakeupTimeout = 0;

        public bool SendingMouse { get => this._sendingMouse; private set => this._sendingMouse = value; }
        public bool SendingKeyboard { get => this._sendingKeyboard; private set => this._sendingKeyboard = value; }

        public InputSender(
            IInputCapturer capturer,
            IRemoteDeviceEntities deviceEntities,
            ICursorHandler cursorHandler,
            IMouseHook mouseHook,
            IKeyboardHook keyboardHook,
            IWindowsApi windowsApi,
            CursorAdjuster cursorAdjuster)
        {
            this._capturer = capturer;
            this._deviceEntities = deviceEntities;
            this._cursorHandler = cursorHandler;
            this._mouseHook = mouseHook;
            this._cursorAdjuster = cursorAdjuster;

            _capturer.PcMousePosChanged += Capturer_PcMousePosChanged;
            this._keyboardHook = keyboardHook;

            // check scroll settings:
            if (!windowsApi.SystemParametersInfo(
                PointerChangeConstants.SPI_GETWHEELSCROLLLINES,
                ref _scrollLines))
            {
                // On failure _scrollLines keeps its initial value, which then caps each wheel
                // step.
                Logger.Log(
                    $"SystemParametersInfo failed with error {Marshal.GetLastWin32Error()}");
            }
        }

        public bool Start(bool isIos, int wakeupTimeout)
        {
            // A second Start keeps the existing provider and timer and ignores the new isIos and
            // timeout.
            if (this._reportProvider != null)
            {
                Logger.Log(level_enum.Info, "Already started");
                return true;
            }

            _wakeupTimeout = wakeupTimeout;
            _reverseScroll = isIos;

            // A timeout of 0 or less leaves keep-alive off; otherwise the timer runs from here on,
            // before any forwarding starts.
            if (_wakeupTimeout > 0)
            {
                _wakeupTimer = new Timer(_wakeupTimeout);
                _wakeupTimer.Elapsed += WakeupTimer_Elapsed;
                _wakeupTimer.Start();
            }

            // isIos is passed to the provider as well as deciding scroll direction.
            this._reportProvider = this._deviceEntities.AddHIDReportProvider(
                String.Empty,
                isIos);

            // Without a provider the start failed, so the keep-alive timer is not left running.
            if (this._reportProvider == null)
            {
                _wakeupTimer?.Dispose();
                _wakeupTimer = null;
            }

            return this._reportProvider != null;
        }

        /// <summary>
        /// Keyboard and mouse forwarding are stopped before the provider is removed.
        /// StopSendingMouse uses int.MinValue as the coordinate for placing the PC cursor; the
        /// coordinate kept for the next forwarding goes back to its starting 0.
        /// </summary>
        public void Stop()
        {
            this.StopSendingKeyboard();
            this.StopSendingMouse(int.MinValue);
            this._lastMouseFromDeviceCoordinate = 0;

            // Removes the provider under the same key argument Start used to add it.
            this._deviceEntities.RemoveHIDReportProvider(String.Empty);
            this._reportProvider = null;

            if (null != _wakeupTimer)
            {
                _wakeupTimer.Stop();
                _wakeupTimer.Dispose();
                _wakeupTimer = null;
            }
        }

        public bool StartSendingMouse()
        {
            if (this.SendingMouse)
            {
                Logger.Log(level_enum.Info, "Already sending mouse");
                return true;
            }

            if (this._reportProvider == null)
            {
                Logger.Log(level_enum.Error, "Failed to get report provider");
                return false;
            }

            RegisterToCapturingMouse();

            // The PC cursor stays locked and hidden while the device has the pointer;
            // StopSendingMouse undoes both.
            this._cursorHandler.Lock();
            this._cursorHandler.Hide();

            Logger.Log(
                $"from device = {_lastMouseFromDeviceCoordinate}, to = {_lastMouseToDeviceCoordinate}, diff = " +
                $"{_lastMouseToDeviceCoordinate - _lastMouseFromDeviceCoordinate}. Edge={this._capturer.Edge}");

            // Turns the offset between the PC pointer's last position along the edge and where the
            // pointer last left the device into a move on the device. For example, 500 on the PC
            // after leaving the device at 200 gives 300; after Stop the stored point is 0, so the
            // offset equals the PC position.
            Point adjusted = _cursorAdjuster.AdjustOnDevice(
                _capturer.Edge,
                _lastMouseToDeviceCoordinate - _lastMouseFromDeviceCoordinate);

            _reportProvider.sendMouseMove(adjusted.X, adjusted.Y);

            ResetWakeupTimer();
            this.SendingMouse = true;
            this._mouseHook.BlockInput = true;
            return true;
        }

        public void StopSendingMouse(int coordinate)
        {
            Logger.Log(
                $"coordinate={coordinate}. Edge={this._capturer.Edge}");

            if (!this.SendingMouse)
            {
                Logger.Log("Already not sending mouse");
                return;
            }

            // Stored so the next StartSendingMouse can offset the device pointer from this point.
            _lastMouseFromDeviceCoordinate = coordinate;

            // The PC cursor is placed from this coordinate, adjusted for the edge, before it is
            // unlocked and shown again.
            Point adjusted = _cursorAdjuster.AdjustOnPc(
                _capturer.Edge,
                _lastMouseFromDeviceCoordinate);

            this._cursorHandler.SetPos(adjusted.X, adjusted.Y);

            this.UnregisterFromCapturingMouse();
            this._cursorHandler.Unlock();
            this._cursorHandler.Show();

            this.SendingMouse = false;
            this._mouseHook.BlockInput = false;
        }

        public bool StartSendingKeyboard()
        {
            Logger.LogFunction();

            if (this.SendingKeyboard)
            {
                Logger.Log("Already sending keyboard");
                return true;
            }

            if (this._reportProvider == null)
            {
                Logger.Log(level_enum.Error, "Failed to get report provider");
                return false;
            }

            // Only keyboard events are attached here; mouse forwarding is separate and may be on
            // or off.
            this.RegisterToCapturingKeyboard();

            this.SendingKeyboard = true;
            this._keyboardHook.BlockInput = true;
            return true;
        }

        public void StopSendingKeyboard()
        {
            Logger.LogFunction();

            if (!this.SendingKeyboard)
            {
                Logger.Log("Already not sending keyboard");
                return;
            }

            this.UnregisterFromCapturingKeyboard();

            this.SendingKeyboard = false;
            this._keyboardHook.BlockInput = false;
        }

        private void RegisterToCapturingMouse()
        {
            // Movement, left and right buttons and the wheel are forwarded; middle-button events
            // are not subscribed here.
            this._capturer.RelativeMouseMove += Capturer_RelativeMouseMove;
            this._capturer.MouseLeftClickDown += Capturer_MouseLeftClickDown;
            this._capturer.MouseLeftClickUp += Capturer_MouseLeftClickUp;
            this._capturer.MouseRightClickDown += Capturer_MouseRightClickDown;
            this._capturer.MouseRightClickUp += Capturer_MouseRightClickUp;
            this._capturer.MouseWheel += Capturer_MouseWheel;
        }

        private void UnregisterFromCapturingMouse()
        {
            this._capturer.RelativeMouseMove -= Capturer_RelativeMouseMove;
            this._capturer.MouseLeftClickDown -= Capturer_MouseLeftClickDown;
            this._capturer.MouseLeftClickUp -= Capturer_MouseLeftClickUp;
            this._capturer.MouseRightClickDown -= Capturer_MouseRightClickDown;
            this._capturer.MouseRightClickUp -= Capturer_MouseRightClickUp;
            this._capturer.MouseWheel -= Capturer_MouseWheel;
        }

        private void RegisterToCapturingKeyboard()
        {
            this._capturer.KeyDown += Capturer_KeyDown;
            this._capturer.KeyUp += Capturer_KeyUp;
            this._capturer.SysKeyDown += Capturer_SysKeyDown;
            this._capturer.SysKeyUp += Capturer_SysKeyUp;
        }

        private void UnregisterFromCapturingKeyboard()
        {
            this._capturer.KeyDown -= Capturer_KeyDown;
            this._capturer.KeyUp -= Capturer_KeyUp;
            this._capturer.SysKeyDown -= Capturer_SysKeyDown;
            this._capturer.SysKeyUp -= Capturer_SysKeyUp;
        }

        /// <summary>
        /// Stopping and starting a System.Timers.Timer restarts its interval, so keep-alive fires
        /// only after a full period with no forwarded input; with no timer this does nothing.
        /// </summary>
        private void ResetWakeupTimer()
        {
            _wakeupTimer?.Stop();
            _wakeupTimer?.Start();
        }

        private void WakeupTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            Logger.LogFunction();

            // Elapsed runs on a thread-pool thread; the timer is paused while the two moves are
            // sent and started again afterwards.
            _wakeupTimer?.Stop();

            Logger.Log("Moving mouse to prevent lock");
            // A one-pixel move right and then left produces activity without leaving the device
            // pointer displaced.
            _reportProvider?.sendMouseMove(1, 0);
            _reportProvider?.sendMouseMove(-1, 0);

            _wakeupTimer?.Start();
        }

        private void Capturer_PcMousePosChanged(int x, int y)
        {
            // Keeps the coordinate that runs along the shared edge: y for a Left or Right device,
            // x for Top or Bottom. With the device on the Right and the pointer at (1919, 400),
            // 400 is kept.
            this._lastMouseToDeviceCoordinate = this._capturer.Edge == DeviceLayout.Edge.Right || this._capturer.Edge == DeviceLayout.Edge.Left ? y : x;
        }

        private void Capturer_RelativeMouseMove(int x, int y)
        {
            Logger.Log($"({x}, {y})");

            // Relative deltas pass through unchanged; nothing is sent once Stop has cleared the
            // provider.
            this._reportProvider?.sendMouseMove(x, y);
            ResetWakeupTimer();
        }

        private void Capturer_MouseLeftClickDown()
        {
            this._reportProvider?.sendMouseLeftClick(true);
            ResetWakeupTimer();
        }

        private void Capturer_MouseLeftClickUp()
        {
            this._reportProvider?.sendMouseLeftClick(false);
            ResetWakeupTimer();
        }
        private void Capturer_MouseRightClickDown()
        {
            this._reportProvider?.sendMouseRightClick(true);
            ResetWakeupTimer();
        }

        private void Capturer_MouseRightClickUp()
        {
            this._reportProvider?.sendMouseRightClick(false);
            ResetWakeupTimer();
        }

        private void Capturer_MouseWheel(int x, int y, int delta)
        {
            // Clamps the wheel step to plus or minus _scrollLines: with 3 lines, 7 becomes 3, -5
            // becomes -3 and 2 stays 2.
            int maxDelta = (int)_scrollLines;
            int normalizedDelta = delta > maxDelta ? maxDelta : delta < -maxDelta ? -maxDelta : delta;

            Logger.Log(level_enum.Trace, $"Mouse wheel {delta}, normalized = {normalizedDelta}");

            // Applied after clamping, so iOS gets the same magnitude with the opposite sign.
            normalizedDelta = _reverseScroll ? -normalizedDelta : normalizedDelta;

            this._reportProvider?.sendMouseScroll(normalizedDelta);
            ResetWakeupTimer();
        }

        /// <summary>
        /// Forwards the capturer's scan code as a key press; KeyUp sends the matching release.
        /// </summary>
        private void Capturer_KeyDown(int scanCode)
        {
            this._reportProvider?.sendKey(scanCode, true);
            ResetWakeupTimer();
        }

        private void Capturer_KeyUp(int scanCode)
        {
            this._reportProvider?.sendKey(scanCode, false);
            ResetWakeupTimer();
        }

        /// <summary>
        /// System keys go through the same sendKey call as ordinary keys.
        /// </summary>
        private void Capturer_SysKeyDown(int scanCode)
        {
            this._reportProvider?.sendKey(scanCode, true);
            ResetWakeupTimer();
        }

        private void Capturer_SysKeyUp(int scanCode)
        {
            this._reportProvider?.sendKey(scanCode, false);
            ResetWakeupTimer();
        }
    }
}
