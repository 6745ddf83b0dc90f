namespace Brimerix.WebPhoneClient.Input
{
    using System;
    using Brimerix.UiCommon;
    using Brimerix.Win32;
    using Brimerix.Win32.Hooks;
    using Linearstar.Windows.RawInput;

    /// <summary>
    /// Captures the PC's mouse and keyboard. The cursor position, clicks and wheel come from the
    /// low-level mouse hook, keys from the keyboard hook, and relative moves from the capturing
    /// window's raw input, which keeps coming while the hooks block the PC's own input.
    /// </summary>
    public class InputCapturer : IInputCapturer
    {
        private readonly ICapturingWindow _window;
        private readonly IMouseHook _mouseHook;
        private readonly IKeyboardHook _keyboardHook;
        private bool _capturing;

        public event Action<int, int> PcMousePosChanged;
        public event Action<int, int> RelativeMouseMove;
        public event Action MouseLeftClickUp;
        public event Action MouseLeftClickDown;
        public event Action MouseRightClickUp;
        public event Action MouseRightClickDown;
        public event Action MouseMiddleClickUp;
        public event Action MouseMiddleClickDown;
        public event Action<int, int, int> MouseWheel;
        public event Action<int> KeyDown;
        public event Action<int> KeyUp;
        public event Action<int> SysKeyDown;
        public event Action<int> SysKeyUp;

        public DeviceLayout.Edge Edge { get; set; }

        public InputCapturer(ICapturingWindow window, IMouseHook mouseHook, IKeyboardHook keyboardHook)
        {
            _window = window;
            _mouseHook = mouseHook;
            _keyboardHook = keyboardHook;
        }

        /// <summary>
        /// Runs on the UI thread, which owns the window and the hooks. A second call while
        /// capturing keeps the first edge and returns true.
        /// </summary>
        public bool Start(DeviceLayout.Edge edge)
        {
            Logger.Log($"edge={edge}");

            if (_capturing)
            {
                Logger.Log(level_enum.Warning, "Already capturing");
                return true;
            }

            Edge = edge;
            if (_window.Create(edge) == IntPtr.Zero)
            {
                Logger.Log(level_enum.Error, "Failed to create the capturing window");
                return false;
            }

            _window.Input += Window_Input;
            _mouseHook.MouseInput += MouseHook_MouseInput;
            _keyboardHook.KeyboardInput += KeyboardHook_KeyboardInput;
            _capturing = true;

            if (!_mouseHook.Install() || !_keyboardHook.Install())
            {
                Logger.Log(level_enum.Error, "Failed to install the input hooks");
                Stop();
                return false;
            }

            return true;
        }

        public void Stop()
        {
            Logger.LogFunction();

            if (!_capturing)
            {
                Logger.Log("Already not capturing");
                return;
            }

            _mouseHook.Uninstall();
            _keyboardHook.Uninstall();
            _mouseHook.MouseInput -= MouseHook_MouseInput;
            _keyboardHook.KeyboardInput -= KeyboardHook_KeyboardInput;
            _window.Input -= Window_Input;
            _window.Destroy();
            _capturing = false;
        }

        private void Window_Input(object sender, RawInputEventArgs e)
        {
            // Only relative moves are deltas; a packet with no move carries buttons, which the
            // mouse hook reports.
            if (e.Data is RawInputMouseData data &&
                (data.Mouse.Flags & RawMouseFlags.MoveAbsolute) == 0 &&
                (data.Mouse.LastX != 0 || data.Mouse.LastY != 0))
            {
                RelativeMouseMove?.Invoke(data.Mouse.LastX, data.Mouse.LastY);
            }
        }

        private void MouseHook_MouseInput(object sender, MouseHookEventArgs e)
        {
            switch (e.Message)
            {
                case User32.WM_MOUSEMOVE:
                    PcMousePosChanged?.Invoke(e.X, e.Y);
                    break;
                case User32.WM_LBUTTONDOWN:
                    MouseLeftClickDown?.Invoke();
                    break;
                case User32.WM_LBUTTONUP:
                    MouseLeftClickUp?.Invoke();
                    break;
                case User32.WM_RBUTTONDOWN:
                    MouseRightClickDown?.Invoke();
                    break;
                case User32.WM_RBUTTONUP:
                    MouseRightClickUp?.Invoke();
                    break;
                case User32.WM_MBUTTONDOWN:
                    MouseMiddleClickDown?.Invoke();
                    break;
                case User32.WM_MBUTTONUP:
                    MouseMiddleClickUp?.Invoke();
                    break;
                case User32.WM_MOUSEWHEEL:
                    // The high word of the mouse data is the signed wheel delta.
                    MouseWheel?.Invoke(e.X, e.Y, (short)(e.MouseData >> 16));
                    break;
                default:
                    break;
            }
        }

        private void KeyboardHook_KeyboardInput(object sender, KeyboardHookEventArgs e)
        {
            switch (e.Message)
            {
                case User32.WM_KEYDOWN:
                    KeyDown?.Invoke(e.ScanCode);
                    break;
                case User32.WM_KEYUP:
                    KeyUp?.Invoke(e.ScanCode);
                    break;
                case User32.WM_SYSKEYDOWN:
                    SysKeyDown?.Invoke(e.ScanCode);
                    break;
                case User32.WM_SYSKEYUP:
                    SysKeyUp?.Invoke(e.ScanCode);
                    break;
                default:
                    break;
            }
        }
    }
}
