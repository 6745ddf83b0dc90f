using System.IO;
using System.Runtime.CompilerServices;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// The back end that Logger hands its lines to (SwigLogger, over the native logger).
    /// </summary>
    public interface ILoggerImpl
    {
        void Log(level_enum level, string tag, string line);
        void LogPrivate(level_enum level, string tag, string line, string pii);
        string PII<T>(T pii);
    }

    /// <summary>
    /// The application's log. Messages are dropped while it is disabled or has no LoggerImpl; the
    /// tag is the calling file's name and each line starts with the calling member.
    /// </summary>
    public static class Logger
    {
        public static bool Enabled { get; set; }
        public static ILoggerImpl LoggerImpl { get; set; }

        public static void Log(string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(level_enum.Info, message, mtd, file);
        }

        public static void Log(level_enum level, string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            var impl = LoggerImpl;
            if (!Enabled || impl == null)
            {
                return;
            }
            impl.Log(level, Path.GetFileNameWithoutExtension(file), $"{mtd}: {message}");
        }

        /// <summary>
        /// A line from the MagicMove feature, at its own level mapped to the native one.
        /// </summary>
        public static void Log(MagicMove.LogLevel level, string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(ToLevel(level), message, mtd, file);
        }

        private static level_enum ToLevel(MagicMove.LogLevel level)
        {
            switch (level)
            {
                case MagicMove.LogLevel.Trace: return level_enum.Trace;
                case MagicMove.LogLevel.Debug: return level_enum.Debug;
                case MagicMove.LogLevel.Info: return level_enum.Info;
                case MagicMove.LogLevel.Warning: return level_enum.Warning;
                case MagicMove.LogLevel.Error: return level_enum.Error;
                default: return level_enum.Critical;
            }
        }

        public static void LogFunction([CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(level_enum.Debug, "called", mtd, file);
        }

        public static void Error(string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(level_enum.Error, message, mtd, file);
        }

        public static void LogWarning(string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(level_enum.Warning, message, mtd, file);
        }

        public static void LogKpi(string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "")
        {
            Log(level_enum.Info, "KPI: " + message, mtd, file);
        }

        /// <summary>
        /// The value as it may be logged: "[redacted]" unless private logs are on.
        /// </summary>
        public static string PII<T>(T value)
        {
            var impl = LoggerImpl;
            return impl == null ? "[redacted]" : impl.PII(value);
        }
    }
}
