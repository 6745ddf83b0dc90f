/*
 * Creates a nearly invisible borderless WPF window, shapes it into a 10-pixel strip along one side
 * of the virtual screen, takes over its native handle and registers it for raw mouse input. Each
 * WM_INPUT message reaching the handle is turned into RawInputData and raised through the Input
 * event. Create must run first, because BringToTop, RemoveFromTop and BringToForeground all use
 * the window it builds; Destroy unregisters the mouse, releases the handle and drops the window.
 * ScreenRectangle records the area the strip was placed against, switching to the primary monitor
 * when the strip crosses monitors.
 */
using Linearstar.Windows.RawInput;
using Microsoft.Win32;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.Input;
using Brimerix.WebPhoneClient.Properties;
using Brimerix.Win32;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Message = System.Windows.Forms.Message;

namespace Brimerix.WebPhoneClient.Input
{
    public class CapturingWindow : NativeWindow, ICapturingWindow, INeighboringScreen
    {
        /// <summary>
        /// Thickness in pixels of the strip along the chosen edge.
        /// </summary>
        public const int WINDOW_STRIP_SIZE = 10;

        private readonly IScreenApi _screenApi;
        private Window _window;

        public event EventHandler<RawInputEventArgs> Input;
        public Rectangle ScreenRectangle { get; private set; }
        public string WindowTitle { get; set; } = Resources.CapturingWindowTitle;

        public CapturingWindow(IScreenApi screenApi)
        {
            _screenApi = screenApi;
        }
        /// <summary>
        /// A second call only logs a warning and returns the current handle, so no second window or
        /// input registration is made. Showing the window comes before WindowInteropHelper so that
        /// WPF has created the native window whose handle is assigned. Input is registered last,
        /// after all repositioning.
        /// </summary>
        public IntPtr Create(DeviceLayout.Edge edge)
        {
            if (Handle != IntPtr.Zero)
            {
                Logger.Log(level_enum.Warning, "Already created");
                return Handle;
            }

            // Zero size and 0.01 opacity keep the window practically unseen while it remains a
            // real shown window. WPF accepts AllowsTransparency only together with
            // WindowStyle.None.
            _window = new Window
            {
                Title = WindowTitle,
                Width = 0,
                Height = 0,
                Left = 0,
                Top = 0,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Opacity = 0.01
            };

            // Force showing the window
            _window.Show();

            // Get the handle
            AssignHandle(new WindowInteropHelper(_window).Handle);

            var allDisplaysRect = _screenApi.GetVirtualScreenRect();
            Logger.Log($"VirtualScreen={allDisplaysRect}");

            // The first placement spans the whole virtual screen; the next call may move it onto
            // the primary monitor.
            var window = AdjustToRectangle(edge, allDisplaysRect);
            AdjustToPrimaryMonitorIfNecessary(edge, window);

            RegisterInput();

            return Handle;
        }

        /// <summary>
        /// Input is unregistered before the handle is released. Afterwards a new Create is needed
        /// before BringToTop or RemoveFromTop can be used.
        /// </summary>
        public void Destroy()
        {
            UnregisterInput();
            DestroyHandle();
            _window = null;
        }

        public IntPtr GetHandle()
        {
            return Handle;
        }

        /// <summary>
        /// Topmost is set only after the minimize-and-restore step has run.
        /// </summary>
        public void BringToTop()
        {
            BringToForeground();

            // Is there really no way to bring it to the top without hacks?!
            _window.Topmost = true;
        }

        public void RemoveFromTop()
        {
            _window.Topmost = false;
        }

        /// <summary>
        /// Minimizes, shows and restores the window, in that order, to pull it forward.
        /// </summary>
        private void BringToForeground()
        {
            _window.WindowState = WindowState.Minimized;
            _window.Show();
            _window.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Every message, WM_INPUT included, still goes to the base handler. Input subscribers run
        /// synchronously on the window's thread.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == User32.WM_INPUT)
            {
                var data = RawInputData.FromHandle(m.LParam);
                Input?.Invoke(this, new RawInputEventArgs(data));
            }

            base.WndProc(ref m);
        }

        private void RegisterInput()
        {
            Logger.LogFunction();
            // InputSink lets this handle receive mouse input while another window is in the
            // foreground.
            RawInputDevice.RegisterDevice(HidUsageAndPage.Mouse, RawInputDeviceFlags.InputSink, Handle);
        }

        private void UnregisterInput()
        {
            Logger.LogFunction();
            RawInputDevice.UnregisterDevice(HidUsageAndPage.Mouse);
        }

        /// <summary>
        /// Left and Top place the strip on the far side of rc, while Right and Bottom place it on
        /// the near side. With rc = (0,0,1920,1080): Left gives x=1910, y=0, 10x1080; Right gives
        /// x=0, 10x1080; Top gives y=1070, 1920x10; Bottom gives y=0, 1920x10. A SetWindowPos
        /// failure throws, which ends Create. The method returns the rectangle it applied.
        /// </summary>
        private Rectangle AdjustToRectangle(DeviceLayout.Edge edge, Rectangle rc)
        {
            var x = edge != DeviceLayout.Edge.Left ? rc.Left : rc.Left + rc.Width - WINDOW_STRIP_SIZE;
            var y = edge != DeviceLayout.Edge.Top ? rc.Top : rc.Top + rc.Height - WINDOW_STRIP_SIZE;
            var cx = edge == DeviceLayout.Edge.Left || edge == DeviceLayout.Edge.Right
                ? WINDOW_STRIP_SIZE
                : rc.Width;
            var cy = edge == DeviceLayout.Edge.Left || edge == DeviceLayout.Edge.Right
                ? rc.Height
                : WINDOW_STRIP_SIZE;

            var windowsApi = new WindowsApi();
            if (!windowsApi.SetWindowPos(Handle, IntPtr.Zero, x, y, cx, cy, User32.SWP_NOZORDER | User32.SWP_SHOWWINDOW))
            {
                Logger.Log(level_enum.Error, $"SetWindowPos failed with error {Marshal.GetLastWin32Error()}");
                throw new Exception("SetWindowPos failed");
            }

            var window = new Rectangle(x, y, cx, cy);
            Logger.Log($"edge={edge}, window={window}");

            return window;
        }

        /// <summary>
        /// ScreenRectangle starts as the strip itself. It is replaced by the whole primary monitor
        /// rectangle only when there are several screens and the strip is not inside a single one;
        /// the strip is then rebuilt against that monitor.
        /// </summary>
        private void AdjustToPrimaryMonitorIfNecessary(DeviceLayout.Edge edge, Rectangle rc)
        {
            ScreenRectangle = rc;

            var numberOfScreens = _screenApi.GetNumberOfScreens();
            if (numberOfScreens == 1)
            {
                Logger.Log("Single monitor");
                return;
            }

            // Multiple monitors - hide the window only if it spans over a few monitors - opening a WPF window
            // doesn't hide the cursor if it spans over multiple monitors.
            if (_screenApi.IsRectInSingleScreen(rc))
            {
                Logger.Log("Entire window is in a single monitor");
                return;
            }

            var primaryRect = _screenApi.GetPrimaryScreenRect();
            Logger.Log($"Adjust the window {rc} to the primary monitor: {primaryRect}");

            ScreenRectangle = primaryRect;
            AdjustToRectangle(edge, primaryRect);
        }
    }
}
