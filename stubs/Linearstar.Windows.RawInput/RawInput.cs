// Stand-in for RawInput.Sharp (namespace Linearstar.Windows.RawInput), which the package source
// here does not serve: the raw-input members that the capturing window and InputCapturer use.
// There is no Windows input queue here: a WM_INPUT lParam (HRAWINPUT) is a GCHandle of the input
// packet, and device registrations are kept in memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Linearstar.Windows.RawInput
{
    [Flags]
    public enum RawInputDeviceFlags
    {
        None = 0,
        Remove = 0x0001,
        /// <summary>The target window gets the input even when it is not in the foreground.</summary>
        InputSink = 0x0100,
    }

    [Flags]
    public enum RawMouseFlags
    {
        /// <summary>LastX and LastY are relative to the last position.</summary>
        None = 0,
        /// <summary>LastX and LastY are absolute, normalised to 0..65535.</summary>
        MoveAbsolute = 0x0001,
    }

    public struct HidUsageAndPage : IEquatable<HidUsageAndPage>
    {
        public static readonly HidUsageAndPage Mouse = new HidUsageAndPage(0x01, 0x02);

        public HidUsageAndPage(ushort usagePage, ushort usage)
        {
            UsagePage = usagePage;
            Usage = usage;
        }

        public ushort UsagePage { get; }

        public ushort Usage { get; }

        public bool Equals(HidUsageAndPage other) => UsagePage == other.UsagePage && Usage == other.Usage;

        public override bool Equals(object obj) => obj is HidUsageAndPage other && Equals(other);

        public override int GetHashCode() => (UsagePage << 16) | Usage;
    }

    public struct RawMouse
    {
        public RawMouse(RawMouseFlags flags, int lastX, int lastY)
        {
            Flags = flags;
            LastX = lastX;
            LastY = lastY;
        }

        public RawMouseFlags Flags { get; }

        public int LastX { get; }

        public int LastY { get; }
    }

    public abstract class RawInputData
    {
        /// <summary>Reads the packet that a WM_INPUT message's lParam refers to.</summary>
        public static RawInputData FromHandle(IntPtr lParam)
        {
            if (lParam == IntPtr.Zero)
            {
                throw new ArgumentException("No raw input handle", nameof(lParam));
            }
            return (RawInputData)GCHandle.FromIntPtr(lParam).Target;
        }
    }

    public class RawInputMouseData : RawInputData
    {
        public RawInputMouseData(RawMouse mouse)
        {
            Mouse = mouse;
        }

        public RawMouse Mouse { get; }
    }

    public abstract class RawInputDevice
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<HidUsageAndPage, IntPtr> _registered = new Dictionary<HidUsageAndPage, IntPtr>();

        /// <summary>Routes the device's raw input to hWndTarget (RegisterRawInputDevices).</summary>
        public static void RegisterDevice(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hWndTarget)
        {
            // Windows refuses InputSink without a target window.
            if ((flags & RawInputDeviceFlags.InputSink) != 0 && hWndTarget == IntPtr.Zero)
            {
                throw new Win32Exception(87, "InputSink needs a target window");
            }
            lock (_lock)
            {
                if ((flags & RawInputDeviceFlags.Remove) != 0)
                {
                    _registered.Remove(usageAndPage);
                }
                else
                {
                    _registered[usageAndPage] = hWndTarget;
                }
            }
        }

        public static void UnregisterDevice(HidUsageAndPage usageAndPage)
        {
            RegisterDevice(usageAndPage, RawInputDeviceFlags.Remove, IntPtr.Zero);
        }
    }
}
