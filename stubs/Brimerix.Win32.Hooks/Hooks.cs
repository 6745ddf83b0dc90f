// Stand-in for the maker's Brimerix.Win32.Hooks library (low-level WH_MOUSE_LL / WH_KEYBOARD_LL
// hooks over SetWindowsHookEx). There is no Windows here: HookInstaller keeps the system's hook
// chain in memory, and SystemInput stands in for the mouse and keyboard, passing each input through
// that chain before Windows (the in-memory WindowsApi) acts on it. The hooks report the input they
// are given and swallow it while BlockInput is set.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brimerix.Win32.Hooks
{
    public class MouseHookEventArgs : EventArgs
    {
        /// <summary>User32.WM_MOUSEMOVE, WM_LBUTTONDOWN, ..., WM_MOUSEWHEEL.</summary>
        public int Message { get; set; }

        /// <summary>The cursor position in screen coordinates.</summary>
        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>For WM_MOUSEWHEEL the high word is the signed wheel delta.</summary>
        public int MouseData { get; set; }
    }

    public class KeyboardHookEventArgs : EventArgs
    {
        /// <summary>User32.WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN or WM_SYSKEYUP.</summary>
        public int Message { get; set; }

        public int ScanCode { get; set; }
    }

    /// <summary>Returns true to swallow the input, so no later hook and no window sees it.</summary>
    public delegate bool LowLevelHookProc(EventArgs input);

    /// <summary>Installs and removes one low-level hook.</summary>
    public interface IHookInstaller
    {
        bool Install(int hookType, LowLevelHookProc proc);

        void Uninstall();
    }

    public class HookInstaller : IHookInstaller
    {
        private static readonly object _lock = new object();
        private static readonly List<KeyValuePair<int, LowLevelHookProc>> _chain = new List<KeyValuePair<int, LowLevelHookProc>>();
        private KeyValuePair<int, LowLevelHookProc>? _installed;

        /// <summary>One hook per installer; a second Install fails until Uninstall.</summary>
        public bool Install(int hookType, LowLevelHookProc proc)
        {
            if (proc == null || (hookType != User32.WH_MOUSE_LL && hookType != User32.WH_KEYBOARD_LL))
            {
                return false;
            }
            lock (_lock)
            {
                if (_installed.HasValue)
                {
                    return false;
                }
                _installed = new KeyValuePair<int, LowLevelHookProc>(hookType, proc);
                _chain.Add(_installed.Value);
            }
            return true;
        }

        public void Uninstall()
        {
            lock (_lock)
            {
                if (_installed.HasValue)
                {
                    _chain.Remove(_installed.Value);
                    _installed = null;
                }
            }
        }

        /// <summary>
        /// Passes the input to the hooks of that type, the most recently installed first. True when
        /// one of them swallowed it.
        /// </summary>
        internal static bool CallHooks(int hookType, EventArgs input)
        {
            List<LowLevelHookProc> procs = new List<LowLevelHookProc>();
            lock (_lock)
            {
                for (int i = _chain.Count - 1; i >= 0; i--)
                {
                    if (_chain[i].Key == hookType)
                    {
                        procs.Add(_chain[i].Value);
                    }
                }
            }
            foreach (var proc in procs)
            {
                if (proc(input))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public interface IMouseHook
    {
        /// <summary>While set, mouse input is reported but swallowed, so the PC cursor stays.</summary>
        bool BlockInput { get; set; }

        event EventHandler<MouseHookEventArgs> MouseInput;

        bool Install();

        void Uninstall();
    }

    public class MouseHook : IMouseHook
    {
        private readonly IHookInstaller _installer;

        public MouseHook(IHookInstaller installer)
        {
            _installer = installer;
        }

        public bool BlockInput { get; set; }

        public event EventHandler<MouseHookEventArgs> MouseInput;

        public bool Install() => _installer.Install(User32.WH_MOUSE_LL, HookProc);

        public void Uninstall() => _installer.Uninstall();

        private bool HookProc(EventArgs input)
        {
            MouseInput?.Invoke(this, (MouseHookEventArgs)input);
            return BlockInput;
        }
    }

    public interface IKeyboardHook
    {
        /// <summary>While set, key input is reported but swallowed, so no PC window gets it.</summary>
        bool BlockInput { get; set; }

        event EventHandler<KeyboardHookEventArgs> KeyboardInput;

        bool Install();

        void Uninstall();
    }

    public class KeyboardHook : IKeyboardHook
    {
        private readonly IHookInstaller _installer;

        public KeyboardHook(IHookInstaller installer)
        {
            _installer = installer;
        }

        public bool BlockInput { get; set; }

        public event EventHandler<KeyboardHookEventArgs> KeyboardInput;

        public bool Install() => _installer.Install(User32.WH_KEYBOARD_LL, HookProc);

        public void Uninstall() => _installer.Uninstall();

        private bool HookProc(EventArgs input)
        {
            KeyboardInput?.Invoke(this, (KeyboardHookEventArgs)input);
            return BlockInput;
        }
    }

    /// <summary>
    /// The PC's mouse and keyboard. Each input goes through the low-level hooks first; a mouse move
    /// that no hook swallows moves the cursor (within its clip rectangle). Keys and buttons that
    /// get through have no window here to go to.
    /// </summary>
    public static class SystemInput
    {
        /// <summary>Moves the mouse to (x, y) in screen coordinates.</summary>
        public static void MoveMouse(int x, int y)
        {
            var input = new MouseHookEventArgs { Message = User32.WM_MOUSEMOVE, X = x, Y = y };
            if (!HookInstaller.CallHooks(User32.WH_MOUSE_LL, input))
            {
                new WindowsApi().SetCursorPos(x, y);
            }
        }

        /// <summary>A button message (User32.WM_LBUTTONDOWN, ...) at the cursor position.</summary>
        public static void MouseButton(int message)
        {
            var cursor = CursorPosition();
            HookInstaller.CallHooks(User32.WH_MOUSE_LL, new MouseHookEventArgs { Message = message, X = cursor.x, Y = cursor.y });
        }

        /// <summary>Turns the wheel by delta (User32.WHEEL_DELTA per notch, negative towards the user).</summary>
        public static void MouseWheel(int delta)
        {
            var cursor = CursorPosition();
            HookInstaller.CallHooks(User32.WH_MOUSE_LL, new MouseHookEventArgs
            {
                Message = User32.WM_MOUSEWHEEL,
                X = cursor.x,
                Y = cursor.y,
                MouseData = delta << 16
            });
        }

        /// <summary>A key going down or up; systemKey for keys typed with Alt held (WM_SYSKEY*).</summary>
        public static void Key(int scanCode, bool down, bool systemKey = false)
        {
            int message = systemKey
                ? (down ? User32.WM_SYSKEYDOWN : User32.WM_SYSKEYUP)
                : (down ? User32.WM_KEYDOWN : User32.WM_KEYUP);
            HookInstaller.CallHooks(User32.WH_KEYBOARD_LL, new KeyboardHookEventArgs { Message = message, ScanCode = scanCode });
        }

        private static CursorUtils.POINT CursorPosition()
        {
            var ci = new CursorUtils.CURSORINFO { cbSize = Marshal.SizeOf(typeof(CursorUtils.CURSORINFO)) };
            new WindowsApi().GetCursorInfo(ref ci);
            return ci.ptScreenPos;
        }
    }
}
