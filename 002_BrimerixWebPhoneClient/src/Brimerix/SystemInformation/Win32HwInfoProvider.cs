using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.Win32SystemInformation;

namespace Brimerix.SystemInformation
{
    /// <summary>
    /// The system and CPU information of this PC, read from the SMBIOS firmware table. It is
    /// gathered once, on first request, and kept; null when it could not be read.
    /// </summary>
    public static class Win32HwInfoProvider
    {
        public class Win32HwInfo
        {
            public SmBiosHwInfoSubProvider.SystemInfo SystemInfo { get; set; }
            public IList<SmBiosHwInfoSubProvider.CPUInfo> CPUInfos { get; set; }
        }

        private static readonly Lazy<Task<Win32HwInfo>> _info =
            new Lazy<Task<Win32HwInfo>>(() => Task.Run(() => GatherInfo()));

        public static Task<Win32HwInfo> GetSystemInformationAsync()
        {
            return _info.Value;
        }

        private static Win32HwInfo GatherInfo()
        {
            try
            {
                var systemInfo = SmBiosHwInfoSubProvider.GetSystemInfo();
                var cpuInfos = SmBiosHwInfoSubProvider.GetCPUInfos();
                if (systemInfo == null || cpuInfos == null)
                {
                    Logger.Log(level_enum.Error, "No system information");
                    return null;
                }

                Logger.Log($"vendor={systemInfo.Vendor}, model={systemInfo.Model}, cpus={cpuInfos.Count}");
                return new Win32HwInfo { SystemInfo = systemInfo, CPUInfos = cpuInfos };
            }
            catch (Exception e)
            {
                Logger.Log(level_enum.Error, $"Failed to read the system information: {e}");
                return null;
            }
        }
    }
}
