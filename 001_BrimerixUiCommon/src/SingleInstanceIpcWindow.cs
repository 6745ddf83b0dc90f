using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Brimerix.UiCommon
{
    /**
     * Solve the problem of application single instance.
     * why not singleton?
     * - Singleton.Instance and Process.IsAlreadyRunning do work
     *   only within a single process.
     * - Since Equalifier is composed of 2 separate processes a cross process
     *   solution is required.
     * 
     * What is it?
     * a mutex that is system wide is acquired on the main window creation.
     * if a main window creation failed, 2 teps are preformed:
     *   1: the code tries to locate the running app.
     *   2: foreground app is activated via WindowProcedure message parsing.
     */
    public class SingleInstanceIpcWindow : Window
    {
        public delegate void OnActivate(ActivationType activationType);
        private OnActivate _onActivate;
        private System.Threading.Mutex _appMutex;
        /// <summary>
        /// Crosses processes as a number. A later launch asks with /normal for the foreground,
        /// with /quit for a forced shutdown and with /startup for the background.
        /// </summary>
        public enum ActivationType {
			ACTIVATION_NORMAL,
			ACTIVATION_QUIT,
			ACTIVATION_NO_UI,
			ACTIVATION_UI_CRASHED,
			ACTIVATION_COMMUNICATION_ERROR
		}

        /// <summary>
        /// WM_USER (0x0400) plus an offset, which is the range for messages private to a window
        /// class.
        /// </summary>
        public const int WM_SCR_ACTIVATE = 0x0400 + 0x0091;

        /// <summary>
        /// Appended to appName to form the hidden window's title.
        /// </summary>
        public const string WINDOW_CAPTION = "SingletonInstance";

        public delegate bool EnumThreadDelegate(IntPtr hwnd, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(uint tThreadId, EnumThreadDelegate enumThreadCallback, IntPtr param);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Finds all windows owned by a process having a given process name
        /// and executing a custom action on those windows.
        /// <param name="processName">
        ///     The name of the process, case-sensitive.
        ///     if null is passed - application process name is assumed, else the ProcessName property of
        ///     Process class instances uses this string to compare.
        /// </param>
        /// <param name="windowAction">The action to execute on each window found.</param>
        /// </summary>
        public static void InvokeOnAnotherWindow(string processName, Action<IntPtr> windowAction, Action<Process> processAction = null)
        {

            Process current = Process.GetCurrentProcess();

            string targetProcessName = processName == null ? current.ProcessName : processName;
            Logger.Log("Looking for " + targetProcessName + " windows");
            Process[] processes = Process.GetProcessesByName(targetProcessName);
            Logger.Log(string.Format("Found {0} processes by the name {1}", processes.Length, targetProcessName));
            foreach (Process p in processes)
            {
                // avoid activating process of different session id (e.g. two users of WTS. Or the service running on WinLogon session should only activate the interactive UI, not its own).
                if (p.SessionId != current.SessionId || p.Id == current.Id)
                {
                    continue;
                }

                // p process is not this app
                List<IntPtr> handles = new List<IntPtr>();
                foreach (ProcessThread t in p.Threads)
                {
                    // The callback returns true so enumeration goes on through all of the thread's
                    // top-level windows.
                    EnumThreadWindows((uint)t.Id,
                        (hwnd, lparam) => { handles.Add(hwnd); return true; }, IntPtr.Zero);
                }
                Logger.Log(string.Format("Found {0} windows", handles.Count));

                foreach (IntPtr hwnd in handles)
                {
                    windowAction(hwnd);
                }
                if (processAction != null)
                {
                    processAction(p);
                }
                // Only the first qualifying process is handled.
                break;
            }
        }

        public static void NotifySecondInstance(ActivationType activationType)
        {
            // The message is posted to every window found, and only a window hooked by wndProc
            // reacts to it. PostMessage does not wait for handling.
            InvokeOnAnotherWindow(null, (hwnd) => PostMessage(hwnd, WM_SCR_ACTIVATE, (IntPtr)(int)activationType, (IntPtr)0));
        }

        /// <summary>
        /// creates a hidden window used for activation of an existing instance.
        /// if the create succeeds (meaning the app is the single instance)
        /// the window handle is initialized through the parameter passed.
        /// </summary>
        /// <returns>true if succeed to create, false otherwise</returns>
        public static SingleInstanceIpcWindow CreateInstanceWindow(string appName, OnActivate onActivate, out bool sameFlavor)
        {
            sameFlavor = false; // for multi-session, defaults to new session.

            bool isNew;
            // a system-wide lock
            System.Threading.Mutex mtx = new System.Threading.Mutex(true, appName, out isNew);
            if (isNew)
            {
                SingleInstanceIpcWindow result = new SingleInstanceIpcWindow(appName, onActivate, mtx);
                // The HWND is created while the window stays hidden, so the hook receives messages
                // without anything showing.
                result.CreateHwnd();
                return result; // success
            }
            else
            {
                // compare process names between the instance and the new app to check if we use the same app flavor (admin, WinLogon, shell).
                sameFlavor = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1;
                return null;
            }
        }

        // use the static method.
        protected SingleInstanceIpcWindow(string appName, OnActivate onActivate, System.Threading.Mutex appMutex)
        {
            // onActivate must be non-null, because wndProc calls it without a check.
            _onActivate += onActivate;
            // Keeping the mutex in a field keeps it reachable for as long as the window lives.
            _appMutex = appMutex;
            // different stuff.
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            Visibility = System.Windows.Visibility.Hidden;
            Title = appName + WINDOW_CAPTION;
        }

        private void CreateHwnd()
        {
            WindowInteropHelper win_helper = new WindowInteropHelper(this);
            // EnsureHandle creates the HWND without showing the window.
            win_helper.EnsureHandle();
            HwndSource source = HwndSource.FromHwnd(win_helper.Handle);
            source.AddHook(wndProc);
        }

        public delegate void OnStringMessageDelegate(string message);
        public event OnStringMessageDelegate OnStringMessage;

        /// <summary>
        /// Returns true when a window of the first instance was found and given the message.
        /// </summary>
        public static bool SendStringMessageToFirstInstance(string message)
        {
            bool sent = false;
            // sent becomes true on the first window reached, even if that window ignores
            // WM_COPYDATA.
            InvokeOnAnotherWindow(null, (hwnd) => { IpcTextMessenger.SendMessage(hwnd, message); sent = true; });
            return sent;
        }

		IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
		{
			switch (msg)
			{
				case IpcTextMessenger.WM_COPYDATA:
					// lparam is valid only while the sender's SendMessage is in progress, so the
					// string is copied out here.
					string s = IpcTextMessenger.DecodeMessage(lparam);
					Logger.Log("Message received from another instance: " + s);
                    if (OnStringMessage != null)
                    {
                        OnStringMessage(s);
                    }
					break;
				case WM_SCR_ACTIVATE:
					// An unknown number is printed as a plain integer and still passed on.
					Logger.Log(level_enum.Info, string.Format("Message WM_SCR_ACTIVATE ({0}) received from another instance", (ActivationType)(int)wparam));
					_onActivate((ActivationType)(int)wparam);
					// Only WM_SCR_ACTIVATE is marked handled; WM_COPYDATA still reaches the
					// default processing.
					handled = true;
					break;
				default:
					break;
			}
			return IntPtr.Zero;
		}

        internal struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

    }

    /// <summary>
    /// Sends strings as raw UTF-16 bytes with no terminator, and reads them back the same way.
    /// </summary>
    public class IpcTextMessenger
    {
        // The WM_COPYDATA message is used to copy data from one process to another process.
        // The data is contained in one structure that is sent using a pointer type parameter (i.e. the data must be on the same machine)
        public const int WM_COPYDATA = 0x004A; // ipc data message.

        /// <summary>
        /// Layout must match the native COPYDATASTRUCT: a pointer-sized value, a 32-bit length and
        /// a pointer.
        /// </summary>
        private struct COPYDATASTRUCT

        {

            public IntPtr dwData;

            public int cbData;

            public IntPtr lpData;

        }

        /// <summary>
        /// HandleDataReceived
        /// Open and get the Data string from WM_COPYDATA.
        /// </summary>

        /// <param name="lparam"></param>

        /// <returns></returns>

        public static string DecodeMessage(IntPtr lparam)
        {
            String str = String.Empty;

            COPYDATASTRUCT arg = (COPYDATASTRUCT)Marshal.PtrToStructure(lparam, typeof(COPYDATASTRUCT));
            // If the size o the data is at least 1 then
            // get it.
            if (arg.cbData > 0)
            {

                // Init the array of bytes.
                byte[] data = new byte[arg.cbData];

                // Init a pointer that points to the begin of the array.
                IntPtr pointer = arg.lpData;

                // Copy the memory that the pointer is pointing to to the byte[] array.
                Marshal.Copy(pointer, data, 0, arg.cbData);

                // Init a char array.
                char[] chars = new char[data.Length / sizeof(char)];

                // Copy the byte[] array to char[] array.
                System.Buffer.BlockCopy(data, 0, chars, 0, data.Length);

                // Convert the char[] array to the string.
                str = new string(chars);
            }
            // cbData of 0 yields an empty string. cbData is expected to be even, at two bytes per
            // char.
            return str;
        }
        /// <summary> Send a string to a process </summary>
        [DllImport("User32")]

        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Send a copy of message via WM_COPYDATA.
        /// </summary>

        /// <param name="hWnd"></param>

        /// <param name="message"></param>

        /// <returns></returns>

        public static void SendMessage(IntPtr hWnd, string message)
        {

            // The string must not be empty.

            if (message.Length > 0)
            {

                // Init an array of bytes.
                byte[] arrBytes = new byte[message.Length * sizeof(char)];

                // Copy the string to a char[] array.
                // Then copy the char[] array to the byte[].
                System.Buffer.BlockCopy(message.ToCharArray(), 0, arrBytes, 0, arrBytes.Length);

                // Allocate the memory to point to it.

                IntPtr pointer = Marshal.AllocCoTaskMem(arrBytes.Length);

                // Copy the data in arrBytes[] array to pointer.
                Marshal.Copy(arrBytes, 0, pointer, arrBytes.Length);

                // Create the struct.
                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                // "abc" gives 6 bytes and no terminating zero; the receiver relies on cbData
                // alone.
                cds.cbData = arrBytes.Length;

                cds.dwData = IntPtr.Zero;
                cds.lpData = pointer;

                // Send the message to the hWnd window.
                SendMessage(hWnd, WM_COPYDATA, 0, ref cds);

                // Free up pointer memory.
                Marshal.FreeCoTaskMem(pointer);
            }

        }

    }

}
