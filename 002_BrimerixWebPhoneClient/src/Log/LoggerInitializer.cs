/*
 * Sets up process logging at start-up from saved settings. Init reads the stored level and private
 * flag, then installs the logger implementation. It fills the shared Common log configuration, and
 * only then enables logging and writes a start-up line with the command line, level, private flag
 * and boot time.
 */
using Brimerix.LocalSettings;
using Brimerix.Os;
using Brimerix.Patterns;
using Brimerix.Swig.common;
using Brimerix.UiCommon;
using System;
using System.Windows;
using Windows.Storage;

namespace Brimerix.WebPhoneClient.Log
{
    internal sealed class LoggerInitializer
    {
        internal const string LOG_LEVEL = "LogLevel";
        internal const string PRIVATE_LOGS = "PrivateLogs";

        private static ILocalSettings Settings { get => Singleton<LocalSettings.LocalSettings>.Instance; }

        /// <summary>
        /// secondInstance only changes the log file name, giving the second phone instance its own
        /// file; every other setting is the same.
        /// </summary>
        internal static void Init(bool secondInstance = false)
        {
            GetPersistentLogSettings(out level_enum_spdlog logLevel, out bool privateLogs);
            Logger.LoggerImpl = new SwigLogger(privateLogs);
            string additionalMsg = "version=20.34.0.12533," +
                $"command line={Environment.CommandLine}, log level={logLevel}, " +
                $"private={privateLogs}, boot time={OsUtils.GetBootTime()}";
            Common.log_enable_private = privateLogs;
            Common.log_level = logLevel;
            Common.log_header = "Webphone.Desktop 20.34.0.12533";
            // Log files go under the app's local cache folder.
            Common.log_folder = ApplicationData.Current.LocalCacheFolder.Path;
            // Overwrite log file name if we are the second phone instance
            if (secondInstance)
            {
                Common.log_name = "scremote.core.desktop.second.log";
            }
            // Enabled is set after all Common values, so the first entry already uses the
            // configured level, folder and name.
            Logger.Enabled = true;
            Logger.Log(level_enum.Info, additionalMsg);
        }

        static void GetPersistentLogSettings(out level_enum_spdlog valueDebugLevel, out bool valuePrivate)
        {
            // A missing level reads as -1, which selects the info level; the private flag is read
            // either way, off when it was never stored.
            var valueFromRegistry = (level_enum_spdlog)Settings.Get(LOG_LEVEL, -1);
            // Any stored value of zero or above is cast straight to the level enum.
            if ((int)valueFromRegistry >= 0)
            {
                valuePrivate = Settings.Get(PRIVATE_LOGS, false);
                valueDebugLevel = valueFromRegistry;
            }
            else
            {
                valuePrivate = Settings.Get(PRIVATE_LOGS, false);
                valueDebugLevel = level_enum_spdlog.info;
            }
        }
    }
}
