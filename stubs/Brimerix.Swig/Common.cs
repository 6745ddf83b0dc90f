// Stand-in for the native core's common module (Brimerix.Swig.common, SWIG bindings of the C++
// core): its file logger and its crash handler.
using System;
using System.IO;
using System.Text;

namespace Brimerix.Swig.common
{
    public enum level_enum_spdlog
    {
        trace,
        debug,
        info,
        warn,
        err,
        critical,
        off
    }

    public static partial class Common
    {
        private static readonly object _fileLock = new object();
        private static string _openedFile;

        public static level_enum_spdlog log_level { get; set; } = level_enum_spdlog.info;
        public static bool log_enable_private { get; set; }
        public static string log_header { get; set; } = "";
        public static string log_folder { get; set; } = Path.GetTempPath();
        public static string log_name { get; set; } = "scremote.core.desktop.log";

        /// <summary>
        /// Appends one line to log_folder\log_name when the level passes log_level. The first line
        /// this process writes to a file is the header.
        /// </summary>
        public static void scremote_log(level_enum level, string tag, string line)
        {
            if ((int)level < (int)log_level || log_level == level_enum_spdlog.off)
            {
                return;
            }
            string path = Path.Combine(log_folder ?? Path.GetTempPath(), log_name);
            var text = new StringBuilder();
            lock (_fileLock)
            {
                if (_openedFile != path)
                {
                    _openedFile = path;
                    text.AppendLine($"{log_header} private={log_enable_private}");
                }
                text.AppendLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{(level_enum_spdlog)(int)level}] [{tag}] {line}");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, text.ToString());
            }
        }
    }

    /// <summary>
    /// The native crash handler (minidumps of native faults). A plain stand-in: there is no native
    /// code here to guard.
    /// </summary>
    public class CExceptionHandler
    {
        public CExceptionHandler(bool createDump, bool showDialog)
        {
        }

        public void SetHandler()
        {
        }
    }
}
