// Stand-in for the maker's Brimerix.Os window control: finding top-level windows by title and
// bringing them to the foreground or minimizing them, through user32. Where user32 cannot be
// loaded (not on Windows) no window is found.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Brimerix.Os
{
    public class WindowController
    {
        /// <summary>The class of the frame window that hosts a packaged app's main window.</summary>
        public const string MAIN_WINDOW_CLASSNAME = "ApplicationFrameWindow";

        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;
        private const int GWLP_HWNDPARENT = -8;

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hwnd, int command);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hwnd, int index, IntPtr value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong32(IntPtr hwnd, int index, int value);

        /// <summary>
        /// Finds the top-level window titled windowTitle and brings it to the foreground. With
        /// changeOwner, the window titled parentTitle becomes its owner first, so it stays above
        /// it. False when a window is not found or cannot be brought up.
        /// </summary>
        public bool BringWindowToForeground(string windowTitle, string parentTitle, bool changeOwner)
        {
            try
            {
                var window = FindWindow(null, windowTitle);
                if (window == IntPtr.Zero)
                {
                    return false;
                }

                if (changeOwner && !string.IsNullOrEmpty(parentTitle))
                {
                    var owner = FindWindow(null, parentTitle);
                    if (owner == IntPtr.Zero)
                    {
                        return false;
                    }
                    if (IntPtr.Size == 8)
                    {
                        SetWindowLongPtr64(window, GWLP_HWNDPARENT, owner);
                    }
                    else
                    {
                        SetWindowLong32(window, GWLP_HWNDPARENT, owner.ToInt32());
                    }
                }

                if (IsIconic(window))
                {
                    ShowWindow(window, SW_RESTORE);
                }
                return SetForegroundWindow(window);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Trace.TraceWarning($"WindowController: no window system ({e.Message})");
                return false;
            }
        }

        /// <summary>
        /// Minimizes each top-level window of the class and title that belongs to the process, or
        /// hosts a window of it (a packaged app's frame). True when one was minimized.
        /// </summary>
        public bool MinimizeWindow(string processName, string className, string windowTitle)
        {
            try
            {
                var minimized = false;
                var window = IntPtr.Zero;
                while ((window = FindWindowEx(IntPtr.Zero, window, className, windowTitle)) != IntPtr.Zero)
                {
                    if (BelongsTo(window, processName))
                    {
                        minimized |= ShowWindow(window, SW_MINIMIZE);
                    }
                }
                return minimized;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Trace.TraceWarning($"WindowController: no window system ({e.Message})");
                return false;
            }
        }

        private static bool BelongsTo(IntPtr window, string processName)
        {
            if (IsOfProcess(window, processName))
            {
                return true;
            }

            var found = false;
            EnumChildWindows(window, (child, _) =>
            {
                found = IsOfProcess(child, processName);
                return !found;
            }, IntPtr.Zero);
            return found;
        }

        private static bool IsOfProcess(IntPtr window, string processName)
        {
            GetWindowThreadProcessId(window, out uint processId);
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    return string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (ArgumentException)
            {
                // The process has ended.
                return false;
            }
        }
    }
}
