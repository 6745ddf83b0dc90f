// Stand-in for the packaged front end, the host that starts this program and talks to it over
// app services. It plays that host for Windows' own stand-ins: the package's identity, the app
// services it serves, its packaged processes and the launches of it.
using System;
using System.Collections.Concurrent;
using Windows.ApplicationModel.AppService;

namespace FrontEnd
{
    public static class PackagedFrontEnd
    {
        private static readonly ConcurrentDictionary<string, Action<AppServiceTriggerDetails>> _appServices =
            new ConcurrentDictionary<string, Action<AppServiceTriggerDetails>>();

        /// <summary>The package family name of the front end's package, which this program runs in.</summary>
        public static string FamilyName { get; set; } = "Brimerix.WebPhone_standin";

        /// <summary>Process id to package family name, for the processes the package runs.</summary>
        public static ConcurrentDictionary<int, string> PackagedProcesses { get; } = new ConcurrentDictionary<int, string>();

        /// <summary>Each launch of the front end: what was launched, with which arguments.</summary>
        public static ConcurrentQueue<Tuple<string, string>> Launches { get; } = new ConcurrentQueue<Tuple<string, string>>();

        public static event Action<string, string> Launched;

        /// <summary>
        /// Serves an app service of the package; each connection opened to it is handed to
        /// onConnection, as Windows hands it to the app's background task.
        /// </summary>
        public static void RegisterAppService(string serviceName, Action<AppServiceTriggerDetails> onConnection)
        {
            _appServices[serviceName] = onConnection;
        }

        public static void UnregisterAppService(string serviceName)
        {
            _appServices.TryRemove(serviceName, out _);
        }

        internal static Action<AppServiceTriggerDetails> FindAppService(string packageFamilyName, string serviceName)
        {
            if (packageFamilyName != FamilyName || serviceName == null)
            {
                return null;
            }
            return _appServices.TryGetValue(serviceName, out var onConnection) ? onConnection : null;
        }

        /// <summary>Starts the front end: target is its app id or a protocol URI.</summary>
        public static void Launch(string target, string arguments)
        {
            Launches.Enqueue(Tuple.Create(target, arguments));
            Launched?.Invoke(target, arguments);
        }
    }
}
