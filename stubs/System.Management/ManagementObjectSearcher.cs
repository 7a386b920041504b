// Stand-in for WMI (System.Management) off Windows: answers the four queries that SysInfo asks
// from this machine's /proc/cpuinfo, /proc/stat, /etc/os-release, /proc/meminfo and /sys/class/drm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<Dictionary<string, object>> objects)
        {
            this.objects = objects.Select(o => new ManagementObject(o)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            className = Regex.Match(queryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            switch (className)
            {
                case "Win32_Processor":
                    return Collection(new Dictionary<string, object> { ["Name"] = Field("/proc/cpuinfo", "model name") });
                case "Win32_PerfFormattedData_Counters_ProcessorInformation":
                    return Collection(new Dictionary<string, object> { ["PercentProcessorTime"] = CpuUsage() });
                case "Win32_OperatingSystem":
                    return Collection(new Dictionary<string, object>
                    {
                        ["Caption"] = Field("/etc/os-release", "PRETTY_NAME").Trim('"'),
                        ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
                        ["TotalVisibleMemorySize"] = Kilobytes("MemTotal"),
                        ["FreePhysicalMemory"] = Kilobytes("MemAvailable")
                    });
                case "Win32_VideoController":
                    return new ManagementObjectCollection(VideoControllers());
                default:
                    throw new NotSupportedException($"No stand-in for the WMI class '{className}'.");
            }
        }

        private static ManagementObjectCollection Collection(Dictionary<string, object> properties)
        {
            return new ManagementObjectCollection(new[] { properties });
        }

        // The value of the first "name: value" or "name=value" line of a file.
        private static string Field(string file, string name)
        {
            return File.ReadLines(file)
                .Select(line => line.Split(new[] { ':', '=' }, 2))
                .First(parts => parts.Length == 2 && parts[0].Trim() == name)[1].Trim();
        }

        private static ulong Kilobytes(string name)
        {
            return ulong.Parse(Field("/proc/meminfo", name).Split(' ')[0]);
        }

        // The share of the time that all CPUs were busy over a tenth of a second, from /proc/stat.
        private static ulong CpuUsage()
        {
            var first = CpuTimes();
            Thread.Sleep(100);
            var second = CpuTimes();
            var total = second.Sum() - first.Sum();
            var idle = second[3] + second[4] - first[3] - first[4];

            return total == 0 ? 0 : (ulong)Math.Round(100.0 * (total - idle) / total);
        }

        private static long[] CpuTimes()
        {
            return File.ReadLines("/proc/stat").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Select(long.Parse).ToArray();
        }

        private static IEnumerable<Dictionary<string, object>> VideoControllers()
        {
            const string drm = "/sys/class/drm";
            if (!Directory.Exists(drm))
            {
                return Enumerable.Empty<Dictionary<string, object>>();
            }

            return Directory.GetDirectories(drm)
                .Where(card => Regex.IsMatch(Path.GetFileName(card), @"^card\d+$") && File.Exists(Path.Combine(card, "device", "uevent")))
                .Select(card =>
                {
                    var driver = Field(Path.Combine(card, "device", "uevent"), "DRIVER");
                    var version = Path.Combine("/sys/module", driver, "version");
                    return new Dictionary<string, object>
                    {
                        ["Name"] = driver,
                        ["DriverVersion"] = File.Exists(version) ? File.ReadAllText(version).Trim() : string.Empty
                    };
                }).ToList();
        }
    }
}
