using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Downloader
{
    internal static class ActionStatus
    {
        private static readonly string statusUrl = ConfigurationManager.AppSettings["StatusUrl"];

        private static string installId;
        private static string version;
        private static string referrerUrl;
        private static bool? isVirtualizationEnabled;
        private static string hwid;
        private static string emulatorType;

        public static void Initialize(string installId, string version, string referrerUrl, bool isVirtualizationEnabled, string hwid, string emulatorType)
        {
            ActionStatus.installId = installId;
            ActionStatus.version = version;
            ActionStatus.referrerUrl = referrerUrl;
            ActionStatus.isVirtualizationEnabled = isVirtualizationEnabled;
            ActionStatus.hwid = hwid;
            ActionStatus.emulatorType = emulatorType;
        }

        public static void SendStatus(Status status)
        {
            Send(new Dictionary<string, object> { ["Status"] = status.ToString() });
        }

        public static void SendException(Exception exception)
        {
            Send(new Dictionary<string, object> { ["Exception"] = exception?.Message, ["StackTrace"] = exception?.StackTrace });
        }

        public static void SendSysInfo(string cpu, string cpuUsage, string os, string osArchitecture, string ram, string ramFree,
            string hddFreeSpace, string dotNetVersions, string gpu, string haxmData, string virtualizationData, string bandwidth)
        {
            Send(new Dictionary<string, object>
            {
                ["CPU"] = cpu,
                ["CPUUsage"] = cpuUsage,
                ["OS"] = os,
                ["OSArchitecture"] = osArchitecture,
                ["RAM"] = ram,
                ["RAMFree"] = ramFree,
                ["HDDFreeSpace"] = hddFreeSpace,
                ["DotNetVersions"] = dotNetVersions,
                ["GPU"] = gpu,
                ["HaxmData"] = haxmData,
                ["VirtualizationData"] = virtualizationData,
                ["Bandwidth"] = bandwidth
            });
        }

        private static void Send(Dictionary<string, object> report)
        {
            report["InstallId"] = installId;
            report["Version"] = version;
            report["ReferrerUrl"] = referrerUrl;
            report["IsVirtualizationEnabled"] = isVirtualizationEnabled;
            report["Hwid"] = hwid;
            report["EmulatorType"] = emulatorType;

            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.UploadString(statusUrl, JsonConvert.SerializeObject(report.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value)));
                }
            }
            catch (Exception)
            {
                // A report that can't be delivered never stops the downloader.
            }
        }
    }
}
