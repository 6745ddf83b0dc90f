/*
 * Controls the system cursor for the capturing window. Lock raises that window and confines the
 * cursor to its rectangle, and Unlock lowers the window and lifts the confinement. Show and Hide
 * call ShowCursor repeatedly, because Windows keeps a display counter, and stop once the counter
 * is on the wanted side of zero. Each Win32 failure is logged with the last error rather than
 * thrown.
 */
using Brimerix.UiCommon;
using Brimerix.Win32;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Brimerix.WebPhoneClient.Input
{
    public class CursorHandler : ICursorHandler
    {
        /// <summary>
        /// Upper bound on ShowCursor calls made by each Show or Hide.
        /// </summary>
        private const int CURSOR_VISIBILITY_RETRIES = 10;

        private readonly ICapturingWindow _capturingWindow;
        private readonly IWindowsApi _windowsApi;

        public CursorHandler(ICapturingWindow capturingWindow, IWindowsApi windowsApi)
        {
            _capturingWindow = capturingWindow;
            _windowsApi = windowsApi;
        }

        /// <summary>
        /// The clip equals the window's current rectangle, which is the thin strip CapturingWindow
        /// placed, so the cursor is held inside it. If GetWindowRect or ClipCursor fails, the
        /// method logs and returns with the cursor unconfined.
        /// </summary>
        public void Lock()
        {
            // Show the window so it could clip the cursor
            _capturingWindow.BringToTop();

            // Clip the cursor to the window
            var rect = default(WindowUtils.RECT);
            if (!_windowsApi.GetWindowRect(_capturingWindow.GetHandle(), ref rect))
            {
                Logger.Log(level_enum.Error, $"GetWindowRect failed with error {Marshal.GetLastWin32Error()}");
                return;
            }

            if (!_windowsApi.ClipCursor(ref rect))
            {
                Logger.Log(level_enum.Error, $"ClipCursor failed with error {Marshal.GetLastWin32Error()}");
                return;
            }

            Logger.Log($"Cursor clip = {(Rectangle)rect}");
        }

        /// <summary>
        /// Passing null to ClipCursor lets the cursor move over the whole screen again.
        /// </summary>
        public void Unlock()
        {
            // Take the window off the top
            _capturingWindow.RemoveFromTop();

            // Release the cursor clip
            if (!_windowsApi.ClipCursor(null))
            {
                Logger.Log(level_enum.Error, $"ClipCursor failed with error {Marshal.GetLastWin32Error()}");
                return;
            }

            Logger.Log("Cursor unclipped");
        }

        /// <summary>
        /// ShowCursor returns the new display count, and the cursor is visible at zero or above.
        /// Starting from -3, the calls give -2, -1 and 0, so the method returns after 3 attempts.
        /// The IsCursorHidden result only changes logging: the loop always runs, so an already
        /// shown cursor still gets one increment.
        /// </summary>
        public void Show()
        {
            var isHidden = IsCursorHidden();
            if (isHidden == false)
            {
                Logger.Log("Cursor already shown");
            }

            for (var i = 0; i < CURSOR_VISIBILITY_RETRIES; i++)
            {
                var res = _windowsApi.ShowCursor(true);
                if (res >= 0)
                {
                    Logger.Log($"Cursor shown after {i + 1} attempts. Ref count = {res}");
                    return;
                }
            }

            Logger.Log($"Failed to show cursor after {CURSOR_VISIBILITY_RETRIES} attempts");
        }

        /// <summary>
        /// This mirrors Show: each call lowers the count, and the method stops once it goes below
        /// zero. For example, a count of 0 becomes -1 after one attempt.
        /// </summary>
        public void Hide()
        {
            var isHidden = IsCursorHidden();
            if (isHidden == true)
            {
                Logger.Log("Cursor already hidden");
            }

            for (var i = 0; i < CURSOR_VISIBILITY_RETRIES; i++)
            {
                var res = _windowsApi.ShowCursor(false);
                if (res < 0)
                {
                    Logger.Log($"Cursor hidden after {i + 1} attempts. Ref count = {res}");
                    return;
                }
            }

            Logger.Log($"Failed to hide cursor after {CURSOR_VISIBILITY_RETRIES} attempts");
        }

        public void SetPos(int x, int y)
        {
            Logger.Log($"Setting cursor pos to ({x}, {y})");
            if (!_windowsApi.SetCursorPos(x, y))
            {
                Logger.Log(level_enum.Error, $"Failed to set cursor pos. Error = {Marshal.GetLastWin32Error()}");
            }
        }

        /// <summary>
        /// Returns true when the flags are 0, false for any nonzero flags, and null if
        /// GetCursorInfo fails. cbSize must be set before the call, as Win32 requires.
        /// </summary>
        private bool? IsCursorHidden()
        {
            var ci = new CursorUtils.CURSORINFO
            {
                cbSize = Marshal.SizeOf(typeof(CursorUtils.CURSORINFO))
            };

            if (_windowsApi.GetCursorInfo(ref ci))
            {
                Logger.Log($"GetCursorInfo returned flags = {ci.flags}");
                return ci.flags == 0;
            }

            Logger.Log(level_enum.Error, $"GetCursorInfo failed. Error = {Marshal.GetLastWin32Error()}");
            return null;
        }
    }
}
