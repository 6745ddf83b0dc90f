/*
 * Applies log settings sent over an IPC pipe while the app runs. The constructor subscribes to the
 * pipe. Each message of class "log" that carries an int LogLevel and a bool Private updates the
 * shared Common logging state. Any value that changed is saved under the same keys
 * LoggerInitializer reads at start-up, so the change survives a restart.
 */
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.LocalSettings;
using Brimerix.Patterns;
using Brimerix.Swig.common;
using Brimerix.UiCommon;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using static Brimerix.UiCommon.Logger;

namespace Brimerix.WebPhoneClient.Log
{
    public class LogLevelUpdater
    {
        private ILocalSettings Settings { get => Singleton<LocalSettings.LocalSettings>.Instance; }

        public LogLevelUpdater(IIpcConnectableDuplexPipe pipe)
        {
            LogFunction();
            pipe.MessageReceived += Pipe_MessageReceived;
        }

        private void Pipe_MessageReceived(ValueSet message, System.Func<ValueSet, Task> response)
        {
            // Messages of any other class, or without a string class entry, are left for the
            // pipe's other subscribers.
            if (!message.TryGetValueTyped("class", out string clsString) || clsString != "log")
            {
                return;
            }

            // Set the state - and also LogLevel/Private in our cache
            if (!message.TryGetValueTyped("LogLevel", out int logLevel) ||
                !message.TryGetValueTyped("Private", out bool privateModeOn))
            {
                // Both values are required; if either is missing or has the wrong type, nothing is
                // changed or saved.
                Logger.Log(level_enum.Error, "Missing arguments");
                return;
            }

            Logger.Log(level_enum.Info, $"LogLevel={logLevel}, Private={privateModeOn}");

            var original_logLevel = Common.log_level;
            // Only a level that differs is written, so a repeated message with the current level
            // causes no settings write.
            if ((int)original_logLevel != logLevel)
            {
                Logger.Log(level_enum.Info, $"LogLevel updated to {(level_enum_spdlog)logLevel} instead of {original_logLevel}");
                Common.log_level = (level_enum_spdlog)logLevel;
                Settings.Set("LogLevel", logLevel);
            }

            if (Common.log_enable_private != privateModeOn)
            {
                Logger.Log(level_enum.Info, $"PrivateLogs updated to {privateModeOn} instead of {!privateModeOn}");
                Common.log_enable_private = privateModeOn;
                Settings.Set("PrivateLogs", privateModeOn);
            }
        }
    }
}
