// Stand-in for Windows' own launcher (Windows.System.Launcher, WinRT): opens a file or a folder
// with the machine's own default opener. Also stands for Windows' process diagnostics
// (Windows.System.Diagnostics.ProcessDiagnosticInfo, AppDiagnosticInfo).
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Storage;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchFileAsync(IStorageFile file) => Open(file.Path);

        public static Task<bool> LaunchFolderAsync(IStorageFolder folder) => Open(folder.Path);

        private static Task<bool> Open(string path)
        {
            return Task.Run(() =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                    return true;
                }
                catch (global::System.Exception)
                {
                    return false;
                }
            });
        }
    }
}

namespace Windows.System
{
    public sealed class AppDiagnosticInfo
    {
        internal AppDiagnosticInfo(Windows.ApplicationModel.AppInfo appInfo)
        {
            AppInfo = appInfo;
        }

        public Windows.ApplicationModel.AppInfo AppInfo { get; }
    }
}

namespace Windows.System.Diagnostics
{
    using global::System.Collections.Generic;
    using FrontEnd;

    /// <summary>
    /// A process as Windows describes it: packaged when the packaged front end runs it (its
    /// packaged processes are FrontEnd.PackagedFrontEnd's), else a plain process of the machine.
    /// </summary>
    public sealed class ProcessDiagnosticInfo
    {
        private readonly string _packageFamilyName;

        private ProcessDiagnosticInfo(string packageFamilyName)
        {
            _packageFamilyName = packageFamilyName;
        }

        public bool IsPackaged => _packageFamilyName != null;

        /// <summary>Null when no process has this id.</summary>
        public static ProcessDiagnosticInfo TryGetForProcessId(uint processId)
        {
            if (PackagedFrontEnd.PackagedProcesses.TryGetValue((int)processId, out string family))
            {
                return new ProcessDiagnosticInfo(family);
            }
            try
            {
                global::System.Diagnostics.Process.GetProcessById((int)processId).Dispose();
                return new ProcessDiagnosticInfo(null);
            }
            catch (global::System.ArgumentException)
            {
                return null;
            }
        }

        public IList<AppDiagnosticInfo> GetAppDiagnosticInfos()
        {
            var infos = new List<AppDiagnosticInfo>();
            if (IsPackaged)
            {
                infos.Add(new AppDiagnosticInfo(new Windows.ApplicationModel.AppInfo(_packageFamilyName)));
            }
            return infos;
        }
    }
}
