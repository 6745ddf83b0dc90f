/*
 * Gathers short diagnostic strings about the machine and the running process. The operating system
 * and CPU names come from WMI, and CPU use and working set come from per-process performance
 * counters. Each method catches any exception and returns an empty string instead, so callers get
 * either a value or empty text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace Brimerix.UiCommon
{
    public class SystemInfo
    {
        static public string GetOsDescription()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    object osCaption = results.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

                    // When Caption is missing, the text falls back to Environment.OSVersion's own
                    // string; otherwise the caption is followed by the numeric version in
                    // parentheses.
                    return osCaption !=null ? string.Format("{0} ({1})", (string)osCaption, Environment.OSVersion.Version.ToString()) : Environment.OSVersion.ToString();
                }
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        static public string GetCpuDescription()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name from Win32_Processor"))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    object chipName = results.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Name")).FirstOrDefault();

                    return (chipName != null) ? (string)chipName : string.Empty;
                }
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        static public string GetCpuUsage()
        {
            try
            {
                using (var perfCount = new PerformanceCounter("Process", "% Processor Time", Process.GetCurrentProcess().ProcessName))
                if (perfCount != null)
                {
                    // Two samples taken 100 ms apart are needed, because a rate counter is
                    // computed from the difference between two samples.
                    CounterSample counter1 = perfCount.NextSample();
                    Thread.Sleep(100);
                    CounterSample counter2 = perfCount.NextSample();

                    // The counter reports percent of a single processor, so dividing by the
                    // processor count scales it to the whole machine, e.g. 200 on 8 processors
                    // gives 25.
                    int cpuUsagePercent = (int)(CounterSample.Calculate(counter1, counter2) / Environment.ProcessorCount);

                    return cpuUsagePercent.ToString();
                }
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        static public string GetWorkingSet()
        {
            try
            {
                using (var perfCount = new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().ProcessName))
                if (perfCount != null)
                {
                    // Integer truncation drops any partial megabyte, e.g. 157286400 bytes gives
                    // 150.
                    int workingSet = (int)(perfCount.NextValue() / (1024 * 1024)); // perf counter in Bytes, to convert to MB, need to div by (1024*1024)

                    return workingSet.ToString();
                }
            }
            catch (Exception)
            { }

            return string.Empty;
        }
    }
}
