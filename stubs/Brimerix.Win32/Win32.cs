// Stand-in for the maker's Brimerix.Win32 library (thin wrappers over user32). There is no Windows
// here, so WindowsApi stands in for Windows itself: the cursor position, the cursor clip
// rectangle, the cursor show count, the window rectangles and the wheel setting are kept in memory,
// once for the whole process, and behave as user32 documents them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brimerix.Win32
{
    public static class User32
    {
        public const int WM_INPUT = 0x00FF;

        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const int WM_SYSKEYUP = 0x0105;

        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_MBUTTONDOWN = 0x0207;
        public const int WM_MBUTTONUP = 0x0208;
        public const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>One notch of the wheel.</summary>
        public const int WHEEL_DELTA = 120;

        public const int WH_KEYBOARD_LL = 13;
        public const int WH_MOUSE_LL = 14;

        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_SHOWWINDOW = 0x0040;
    }

    public static class PointerChangeConstants
    {
        public const uint SPI_GETWHEELSCROLLLINES = 0x0068;
    }

    public class WindowUtils
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public static explicit operator Rectangle(RECT r)
            {
                return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
            }
        }
    }

    public class CursorUtils
    {
        public const int CURSOR_SHOWING = 0x0001;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CURSORINFO
        {
            public int cbSize;
            /// <summary>0 when the cursor is hidden, CURSOR_SHOWING when it shows.</summary>
            public int flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }
    }

    public interface IWindowsApi
    {
        bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        bool GetWindowRect(IntPtr hWnd, ref WindowUtils.RECT rect);

        bool ClipCursor(ref WindowUtils.RECT rect);

        /// <summary>Null releases the clip.</summary>
        bool ClipCursor(WindowUtils.RECT? rect);

        /// <summary>Returns the new display count; the cursor shows while it is 0 or more.</summary>
        int ShowCursor(bool show);

        bool SetCursorPos(int x, int y);

        bool GetCursorInfo(ref CursorUtils.CURSORINFO ci);

        bool SystemParametersInfo(uint action, ref uint param);
    }

    public class WindowsApi : IWindowsApi
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<IntPtr, WindowUtils.RECT> _windows = new Dictionary<IntPtr, WindowUtils.RECT>();
        private static Point _cursor;
        private static WindowUtils.RECT? _clip;
        private static int _showCount;
        // Windows' default: three lines per wheel notch.
        private static uint _wheelScrollLines = 3;

        public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags)
        {
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            lock (_lock)
            {
                _windows[hWnd] = new WindowUtils.RECT { Left = x, Top = y, Right = x + cx, Bottom = y + cy };
            }
            return true;
        }

        public bool GetWindowRect(IntPtr hWnd, ref WindowUtils.RECT rect)
        {
            lock (_lock)
            {
                return _windows.TryGetValue(hWnd, out rect);
            }
        }

        public bool ClipCursor(ref WindowUtils.RECT rect)
        {
            lock (_lock)
            {
                _clip = rect;
                // The cursor is moved into the new clip rectangle at once.
                _cursor = Clamp(_cursor.X, _cursor.Y);
            }
            return true;
        }

        public bool ClipCursor(WindowUtils.RECT? rect)
        {
            if (rect.HasValue)
            {
                var value = rect.Value;
                return ClipCursor(ref value);
            }
            lock (_lock)
            {
                _clip = null;
            }
            return true;
        }

        public int ShowCursor(bool show)
        {
            lock (_lock)
            {
                _showCount += show ? 1 : -1;
                return _showCount;
            }
        }

        /// <summary>The cursor stays inside the clip rectangle, as Windows keeps it.</summary>
        public bool SetCursorPos(int x, int y)
        {
            lock (_lock)
            {
                _cursor = Clamp(x, y);
            }
            return true;
        }

        public bool GetCursorInfo(ref CursorUtils.CURSORINFO ci)
        {
            // Windows refuses a structure whose size field is not set.
            if (ci.cbSize != Marshal.SizeOf(typeof(CursorUtils.CURSORINFO)))
            {
                return false;
            }
            lock (_lock)
            {
                ci.flags = _showCount >= 0 ? CursorUtils.CURSOR_SHOWING : 0;
                ci.hCursor = IntPtr.Zero;
                ci.ptScreenPos = new CursorUtils.POINT { x = _cursor.X, y = _cursor.Y };
            }
            return true;
        }

        public bool SystemParametersInfo(uint action, ref uint param)
        {
            if (action != PointerChangeConstants.SPI_GETWHEELSCROLLLINES)
            {
                return false;
            }
            lock (_lock)
            {
                param = _wheelScrollLines;
            }
            return true;
        }

        /// <summary>Right and Bottom lie one past the clip rectangle's last pixel.</summary>
        private static Point Clamp(int x, int y)
        {
            if (_clip.HasValue)
            {
                var clip = _clip.Value;
                x = Math.Max(clip.Left, Math.Min(x, clip.Right - 1));
                y = Math.Max(clip.Top, Math.Min(y, clip.Bottom - 1));
            }
            return new Point(x, y);
        }
    }
}
