// Stand-in for the native core's input module (Brimerix.Swig.input, SWIG bindings of the C++ core):
// the HID report interface, the client of the phone's Bluetooth HID channel, and the module's
// other registered parts. The phone is a device that is not here: HIDDeviceClient keeps every
// report it is sent, in order, instead of sending it over Bluetooth.
using System.Collections.Generic;

namespace Brimerix.Swig.input
{
    /// <summary>Sends mouse and keyboard HID reports to the phone.</summary>
    public interface IHIDReportProvider
    {
        /// <summary>A relative move; int.MinValue or int.MaxValue on an axis pins the cursor to that border.</summary>
        void sendMouseMove(int dx, int dy);

        void sendMouseLeftClick(bool down);

        void sendMouseRightClick(bool down);

        void sendMouseScroll(int lines);

        void sendKey(int scanCode, bool down);
    }

    public enum HidReportKind
    {
        MouseMove,
        MouseLeftClick,
        MouseRightClick,
        MouseScroll,
        Key,
    }

    /// <summary>One report as the phone gets it; only the fields of its kind are set.</summary>
    public class HidReport
    {
        public HidReportKind Kind { get; set; }

        public int Dx { get; set; }

        public int Dy { get; set; }

        public bool Down { get; set; }

        public int Lines { get; set; }

        public int ScanCode { get; set; }

        public bool IsIos { get; set; }

        public override string ToString()
        {
            switch (Kind)
            {
                case HidReportKind.MouseMove:
                    return $"MouseMove({Dx}, {Dy})";
                case HidReportKind.MouseScroll:
                    return $"MouseScroll({Lines})";
                case HidReportKind.Key:
                    return $"Key({ScanCode}, {(Down ? "down" : "up")})";
                default:
                    return $"{Kind}({(Down ? "down" : "up")})";
            }
        }
    }

    /// <summary>The client of the phone's Bluetooth HID channel.</summary>
    public class HIDDeviceClient
    {
        private readonly List<HidReport> _sentReports = new List<HidReport>();

        /// <summary>A copy of the reports sent so far, oldest first.</summary>
        public List<HidReport> SentReports
        {
            get
            {
                lock (_sentReports)
                {
                    return new List<HidReport>(_sentReports);
                }
            }
        }

        public void send(HidReport report)
        {
            lock (_sentReports)
            {
                _sentReports.Add(report);
            }
        }
    }

    /// <summary>The native key-value store. Registered only; nothing here calls it.</summary>
    public class KVStore
    {
    }

    /// <summary>The native scan-code to HID-usage table. Registered only; nothing here calls it.</summary>
    public class ScanCodeConverter
    {
    }

    /// <summary>The native end of the HID driver's IPC. There is no driver here; it only starts.</summary>
    public class HidIpcHandler
    {
        public void start()
        {
        }
    }
}
