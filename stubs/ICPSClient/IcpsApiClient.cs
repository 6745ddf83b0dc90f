// Stand-in for the maker's ICPSClient library, the client of the connectivity service (ICPS). The
// service is not rebuilt: this plain stand-in runs in-process and reports internet availability
// from the network availability that .NET sees (or that ReportInternetAvailability is told).
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ICPSClient
{
    public interface IIcpsClient
    {
        /// <summary>Raised with true or false when internet availability changes while monitoring.</summary>
        event EventHandler<bool> InternetAvailabilityChanged;

        bool IsServiceRunning();

        Version GetServiceVersion();

        Task<bool> StartMonitoringAsync();

        Task<bool> StopMonitoringAsync();
    }

    public class IcpsApiClient : IIcpsClient
    {
        private readonly object _lock = new object();
        private bool _monitoring;
        private bool? _available;

        public event EventHandler<bool> InternetAvailabilityChanged;

        /// <summary>Whether the stand-in service counts as running; it starts out running.</summary>
        public bool ServiceRunning { get; set; } = true;

        public bool IsServiceRunning() => ServiceRunning;

        public Version GetServiceVersion() => typeof(IcpsApiClient).Assembly.GetName().Version;

        /// <summary>Starts monitoring and reports the current availability first.</summary>
        public Task<bool> StartMonitoringAsync()
        {
            lock (_lock)
            {
                if (!ServiceRunning)
                {
                    return Task.FromResult(false);
                }

                if (_monitoring)
                {
                    return Task.FromResult(true);
                }

                _monitoring = true;
                _available = null;
            }

            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            ReportInternetAvailability(NetworkInterface.GetIsNetworkAvailable());
            return Task.FromResult(true);
        }

        public Task<bool> StopMonitoringAsync()
        {
            lock (_lock)
            {
                if (!_monitoring)
                {
                    return Task.FromResult(false);
                }

                _monitoring = false;
            }

            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            return Task.FromResult(true);
        }

        /// <summary>The service's finding; raises the event when monitoring and the value changed.</summary>
        public void ReportInternetAvailability(bool available)
        {
            lock (_lock)
            {
                if (!_monitoring || _available == available)
                {
                    return;
                }

                _available = available;
            }

            Trace.WriteLine($"ICPS: internet available={available}");
            InternetAvailabilityChanged?.Invoke(this, available);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            ReportInternetAvailability(e.IsAvailable);
        }
    }
}
