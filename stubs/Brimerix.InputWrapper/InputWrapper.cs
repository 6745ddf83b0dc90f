// Stand-in for the maker's Brimerix.InputWrapper library (managed wrappers over the native core's
// input module): the entities of the connected phone, which hand out HID report providers, and
// the bindings of the HID driver's IPC handler. The phone is a device that is not here; the
// reports go to HIDDeviceClient, which keeps them.
using System.Collections.Generic;
using System.Diagnostics;
using Brimerix.Swig.input;

namespace Brimerix.InputWrapper
{
    public interface IRemoteDeviceEntities
    {
        /// <summary>Opens a report channel to the phone under key; null when the key is taken.</summary>
        IHIDReportProvider AddHIDReportProvider(string key, bool isIos);

        void RemoveHIDReportProvider(string key);
    }

    public class RemoteDeviceEntities : IRemoteDeviceEntities
    {
        private readonly Dictionary<string, HIDReportProvider> _providers = new Dictionary<string, HIDReportProvider>();

        public RemoteDeviceEntities(HIDDeviceClient deviceClient)
        {
            DeviceClient = deviceClient;
        }

        public HIDDeviceClient DeviceClient { get; }

        /// <summary>The providers open now, by key.</summary>
        public IReadOnlyDictionary<string, HIDReportProvider> Providers
        {
            get
            {
                lock (_providers)
                {
                    return new Dictionary<string, HIDReportProvider>(_providers);
                }
            }
        }

        public IHIDReportProvider AddHIDReportProvider(string key, bool isIos)
        {
            lock (_providers)
            {
                if (_providers.ContainsKey(key))
                {
                    Trace.WriteLine($"A HID report provider is already open under '{key}'");
                    return null;
                }
                var provider = new HIDReportProvider(DeviceClient, isIos);
                _providers.Add(key, provider);
                return provider;
            }
        }

        public void RemoveHIDReportProvider(string key)
        {
            lock (_providers)
            {
                if (_providers.TryGetValue(key, out var provider))
                {
                    provider.Close();
                    _providers.Remove(key);
                }
            }
        }
    }

    /// <summary>Turns each call into a report for the phone; once closed, reports are dropped.</summary>
    public class HIDReportProvider : IHIDReportProvider
    {
        private readonly HIDDeviceClient _client;
        private volatile bool _closed;

        public HIDReportProvider(HIDDeviceClient client, bool isIos)
        {
            _client = client;
            IsIos = isIos;
        }

        public bool IsIos { get; }

        public void sendMouseMove(int dx, int dy) => Send(new HidReport { Kind = HidReportKind.MouseMove, Dx = dx, Dy = dy });

        public void sendMouseLeftClick(bool down) => Send(new HidReport { Kind = HidReportKind.MouseLeftClick, Down = down });

        public void sendMouseRightClick(bool down) => Send(new HidReport { Kind = HidReportKind.MouseRightClick, Down = down });

        public void sendMouseScroll(int lines) => Send(new HidReport { Kind = HidReportKind.MouseScroll, Lines = lines });

        public void sendKey(int scanCode, bool down) => Send(new HidReport { Kind = HidReportKind.Key, ScanCode = scanCode, Down = down });

        internal void Close()
        {
            _closed = true;
        }

        private void Send(HidReport report)
        {
            if (_closed)
            {
                Trace.WriteLine($"HID report provider closed, {report} dropped");
                return;
            }
            report.IsIos = IsIos;
            _client.send(report);
        }
    }

    /// <summary>Binds the native HID IPC handler; Init starts it.</summary>
    public class HidIpcHandlerBindings
    {
        private readonly HidIpcHandler _handler;

        public HidIpcHandlerBindings(HidIpcHandler handler)
        {
            _handler = handler;
        }

        public void Init()
        {
            _handler.start();
        }
    }
}
