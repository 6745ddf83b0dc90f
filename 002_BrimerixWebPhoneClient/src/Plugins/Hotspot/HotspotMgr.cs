using System;
using System.Threading.Tasks;
using ICPSClient;
using Intel.PubSub.concrete;
using Microsoft.Extensions.Logging;

namespace Brimerix.WebPhoneClient.Plugins.Hotspot
{
    /// <summary>
    /// Watches internet reachability through the connectivity service (ICPS) and publishes
    /// Topic.NoInternet when it is lost, so the front end can offer the phone's hotspot.
    /// </summary>
    public class HotspotMgr
    {
        public enum Topic
        {
            NoInternet,
        }

        private readonly ILogger _logger;
        private readonly IIcpsClient _icps;
        private readonly NotificationPubsub _pubsub;
        private readonly object _lock = new object();

        /// <summary>
        /// True while the last NoInternet still stands: internet has not come back and the user has
        /// not connected by hand.
        /// </summary>
        private bool _noInternetPending;

        public HotspotMgr(ILogger logger, IIcpsClient icps, NotificationPubsub pubsub)
        {
            _logger = logger;
            _icps = icps;
            _pubsub = pubsub;
            _icps.InternetAvailabilityChanged += Icps_InternetAvailabilityChanged;
        }

        public async Task<bool> StartMonitor()
        {
            if (!_icps.IsServiceRunning())
            {
                _logger.LogWarning("ICPS is not running, cannot monitor");
                return false;
            }

            bool started = await _icps.StartMonitoringAsync();
            _logger.LogInformation($"Monitoring started={started}");
            return started;
        }

        public async Task<bool> StopMonitor()
        {
            bool stopped = await _icps.StopMonitoringAsync();
            lock (_lock)
            {
                _noInternetPending = false;
            }

            _logger.LogInformation($"Monitoring stopped={stopped}");
            return stopped;
        }

        public Version GetVersion() => _icps.GetServiceVersion();

        public bool IsICPSRunning() => _icps.IsServiceRunning();

        /// <summary>Publishes the last NoInternet again while it still stands.</summary>
        public void ReplayNotification()
        {
            bool pending;
            lock (_lock)
            {
                pending = _noInternetPending;
            }

            _logger.LogInformation($"Replay: pending={pending}");
            if (pending)
            {
                _pubsub.Publish(Topic.NoInternet, null);
            }
        }

        /// <summary>The user joined a network by hand, so the last NoInternet is settled.</summary>
        public void NotifyManualConnect()
        {
            lock (_lock)
            {
                _noInternetPending = false;
            }

            _logger.LogInformation("User connected manually");
        }

        private void Icps_InternetAvailabilityChanged(object sender, bool available)
        {
            _logger.LogInformation($"Internet available={available}");
            lock (_lock)
            {
                _noInternetPending = !available;
            }

            if (!available)
            {
                _pubsub.Publish(Topic.NoInternet, null);
            }
        }
    }
}
