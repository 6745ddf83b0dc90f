/*
 * Finds and launches the UWP client process by name, using static members only. The process name
 * is chosen once, from the deployment mode. IsProcessRunning and Process look up processes by that
 * name. TerminateProcess activates the package's App entry with the given arguments only when at
 * least one such process exists, and reports whether it did.
 */
using System;
using System.Diagnostics;

using Brimerix.UiCommon;
using Brimerix.PluginManager;
using Brimerix.Ipc;
using Brimerix.Os;

namespace Brimerix.WebPhoneClient
{
    public class UwpProcessController
    {
        public static readonly string UWP_PROCESS_NAME =
                Packaging.Deployed.ToWindowsApp ? "IntelUnison" : "WebPhoneUniversalClient";

        public UwpProcessController()
        {
        }

        public static bool IsProcessRunning
        {
            get
            {
                Process[] processes = GetProcessInstances();

                Logger.Log(string.Format("universal processes ({0}) count={1}", UWP_PROCESS_NAME, processes.Length));

                return (processes.Length > 0);
            }
        }

        public static bool TerminateProcess(string param)
        {
            Logger.LogFunction();

            if (IsProcessRunning)
            {
                // The running instance is not killed here; the app is activated again with param,
                // and true only means that activation was issued.
                CreateProcess(param);
                return true;
            }

            return false;
        }

        public static void CreateProcess(String args = null)
        {
            Logger.LogFunction();

            // The application ID is the package family name plus the entry id, so a family name F
            // gives "F!App".
            var applicationId = Windows.ApplicationModel.Package.Current.Id.FamilyName + "!App";

            Logger.Log("using activator to start " + applicationId + ", args = " + args);
            OsUtils.LaunchUwpApp(applicationId, args);

            Logger.Log("Exiting LaunchUwpProcess");
        }

        public static Process Process
        {
            get
            {
                Process[] processes = GetProcessInstances();
                // Zero matches or several matches both give null, so a process comes back only
                // when exactly one instance is running.
                if (processes.Length == 1)
                {
                    return processes[0];
                }
                return null;
            }
        }

        private static Process[] GetProcessInstances()
        {
            return Process.GetProcessesByName(UWP_PROCESS_NAME);
        }
    }
}
