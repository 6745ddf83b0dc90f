// Stand-in for the maker's MagicTap library and the tap sensor under it: the RPC to the sensor
// service (a device, so a plain stand-in that reports only what is injected in simulation mode),
// the sensor that turns its reports into taps, and the trigger over the sensor.
using System;
using System.Threading.Tasks;

namespace MagicTap
{
    /// <summary>The sensor service's RPC interface.</summary>
    public interface IEllipticLabsRpcInterop
    {
        /// <summary>A detection report from the sensor service.</summary>
        event Action<byte[]> ReportReceived;

        bool Connect();

        void Disconnect();

        bool SetSimulationMode(bool on);

        /// <summary>Sends data to the sensor service; false when not connected.</summary>
        bool SendData(byte[] data);
    }

    /// <summary>
    /// The sensor service stand-in: there is no sensor here, so reports come only from data sent in
    /// simulation mode, which the service plays back as a detection.
    /// </summary>
    public class EllipticLabsRpcInteropWrapper : IEllipticLabsRpcInterop
    {
        private readonly object _lock = new object();
        private bool _connected;
        private bool _simulation;

        public event Action<byte[]> ReportReceived;

        public bool Connect()
        {
            lock (_lock)
            {
                _connected = true;
                return true;
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                _connected = false;
            }
        }

        public bool SetSimulationMode(bool on)
        {
            lock (_lock)
            {
                _simulation = on;
                return true;
            }
        }

        public bool SendData(byte[] data)
        {
            bool playBack;
            lock (_lock)
            {
                if (!_connected || data == null)
                {
                    return false;
                }

                playBack = _simulation;
            }

            if (playBack)
            {
                ReportReceived?.Invoke(data);
            }

            return true;
        }
    }

    /// <summary>The tap sensor: running while connected to the service; a non-empty report is a tap.</summary>
    public class EllipticLabsSensor
    {
        private readonly IEllipticLabsRpcInterop _rpc;
        private readonly object _lock = new object();
        private bool _running;

        public EllipticLabsSensor(IEllipticLabsRpcInterop rpc)
        {
            _rpc = rpc;
            _rpc.ReportReceived += Rpc_ReportReceived;
        }

        public event Action TapDetected;

        public event Action<bool> RunningChanged;

        public bool Start()
        {
            lock (_lock)
            {
                if (_running)
                {
                    return true;
                }

                if (!_rpc.Connect())
                {
                    return false;
                }

                _running = true;
            }

            RunningChanged?.Invoke(true);
            return true;
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!_running)
                {
                    return;
                }

                _rpc.Disconnect();
                _running = false;
            }

            RunningChanged?.Invoke(false);
        }

        public bool SetSimulationMode(bool on) => _rpc.SetSimulationMode(on);

        public bool SendData(byte[] data) => _rpc.SendData(data);

        private void Rpc_ReportReceived(byte[] report)
        {
            bool running;
            lock (_lock)
            {
                running = _running;
            }

            if (running && report.Length > 0)
            {
                TapDetected?.Invoke();
            }
        }
    }

    public interface ITapSensorTrigger
    {
        event Action Tapped;

        event Action<bool> StatusChanged;

        Task<bool> StartAsync();

        Task StopAsync();

        Task<bool> SetSimulationModeAsync(bool on);

        Task<bool> SendDataAsync(byte[] data);
    }

    /// <summary>Drives the sensor off the caller's thread and passes on its taps and status.</summary>
    public class TapSensorTrigger : ITapSensorTrigger
    {
        private readonly EllipticLabsSensor _sensor;

        public TapSensorTrigger(EllipticLabsSensor sensor)
        {
            _sensor = sensor;
            _sensor.TapDetected += () => Tapped?.Invoke();
            _sensor.RunningChanged += running => StatusChanged?.Invoke(running);
        }

        public event Action Tapped;

        public event Action<bool> StatusChanged;

        public Task<bool> StartAsync() => Task.Run(() => _sensor.Start());

        public Task StopAsync() => Task.Run(() => _sensor.Stop());

        public Task<bool> SetSimulationModeAsync(bool on) => Task.Run(() => _sensor.SetSimulationMode(on));

        public Task<bool> SendDataAsync(byte[] data) => Task.Run(() => _sensor.SendData(data));
    }
}
