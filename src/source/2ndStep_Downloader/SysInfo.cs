using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace Downloader
{
    public class SysInfo
    {
        public string CPU { get; set; }
        public string CPUUsage { get; set; }
        public string OS { get; set; }
        public string OSArchitecture { get; set; }
        public string RAM { get; set; }
        public double RAMAvailable { get; set; }
        public string RAMFree { get; set; }
        public string HDDFreeSpace { get; set; }
        public string DotNetVersions { get; set; }
        public bool HasDotNetFramework451 { get { return Check45PlusFromRegistry(); } }
        public string GPU { get; set; }
        public string Network { get; set; }

        private List<string> dotNet = new List<string>();

        public SysInfo()
        {
            try
            {
                // CPU
                try
                {
                    ManagementObject mo1 = new ManagementObjectSearcher("select Name from Win32_Processor").Get().Cast<ManagementObject>().First();
                    CPU = mo1["Name"].ToString();
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }

                // CPU Usage
                try
                {
                    ManagementObject mo1 = new ManagementObjectSearcher("select PercentProcessorTime from Win32_PerfFormattedData_Counters_ProcessorInformation").Get().Cast<ManagementObject>().First();
                    CPUUsage = mo1["PercentProcessorTime"].ToString() + "%";
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }

                // OS, RAM, RAMFree
                try
                {
                    ManagementObject path = new ManagementObjectSearcher("select Caption, OSArchitecture, TotalVisibleMemorySize, FreePhysicalMemory from Win32_OperatingSystem").Get().Cast<ManagementObject>().First();
                    OS = path["Caption"].ToString().Trim();
                    OSArchitecture = path["OSArchitecture"].ToString();
                    RAM = string.Format(CultureInfo.InvariantCulture, "{0:N1}GB", (ulong)path["TotalVisibleMemorySize"] / (1024.0 * 1024.0));
                    RAMAvailable = (ulong)path["TotalVisibleMemorySize"] / (1024.0 * 1024.0);
                    RAMFree = string.Format(CultureInfo.InvariantCulture, "{0:N1}GB", (ulong)path["FreePhysicalMemory"] / (1024.0 * 1024.0));
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }

                // HDDFree
                try
                {
                    var hdd = string.Empty;
                    foreach (DriveInfo variable in DriveInfo.GetDrives())
                    {
                        if (variable.IsReady && variable.DriveType == DriveType.Fixed)
                        {
                            hdd +=
                                string.Format(CultureInfo.InvariantCulture, "{0}{1:N1}GB;", variable.Name.Replace("\\", ""), variable.TotalFreeSpace / (1024.0 * 1024 * 1024));
                        }
                    }

                    if (!string.IsNullOrEmpty(hdd))
                    {
                        hdd = hdd.Remove(hdd.Length - 1, 1);
                        HDDFreeSpace = hdd;
                    }
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }

                // Dot Net
                try
                {
                    GetVersionFromRegistry();

                    Get45PlusFromRegistry();

                    DotNetVersions = string.Join(";", dotNet.ToArray());
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }

                // GPU
                try
                {
                    var mos = new ManagementObjectSearcher("select Name, DriverVersion from Win32_VideoController").Get()
                        .Cast<ManagementObject>().ToList();

                    var gpuText = string.Empty;
                    foreach (var mo in mos)
                    {
                        gpuText += $"{mo["Name"]}:{mo["DriverVersion"]};";
                    }

                    if (!string.IsNullOrEmpty(gpuText))
                    {
                        gpuText = gpuText.Remove(gpuText.Length - 1, 1);
                        GPU = gpuText;
                    }
                }
                catch (Exception e)
                {
                    ActionStatus.SendException(e);
                }
            }
            catch (Exception e)
            {
                ActionStatus.SendException(e);
            }
        }

        private void Get45PlusFromRegistry()
        {
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    dotNet.Add(CheckFor45PlusVersion((int)ndpKey.GetValue("Release")));
                }
                else
                {
                    dotNet.Add("No 4.5+");
                }
            }
        }

        private bool Check45PlusFromRegistry()
        {
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    return (int)ndpKey.GetValue("Release") >= 378675;

                }
                else
                {
                    return false;
                }
            }
        }

        private string CheckFor45PlusVersion(int releaseKey)
        {
            if (releaseKey >= 460798)
                return "4.7+";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5+";
        }

        private void GetVersionFromRegistry()
        {
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        if (install == "")
                        {//no install info, must be later                            
                            dotNet.Add(versionKeyName + " " + name);
                        }
                        else
                        {
                            if (sp != "" && install == "1")
                            {
                                dotNet.Add(versionKeyName + " " + name + "  SP" + sp);
                            }
                        }

                        if (name != "")
                        {
                            continue;
                        }

                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            name = (string)subKey.GetValue("Version", "");
                            if (name != "")
                                sp = subKey.GetValue("SP", "").ToString();
                            install = subKey.GetValue("Install", "").ToString();
                            if (install == "")
                            {//no install info, must be later
                                dotNet.Add(versionKeyName + " " + name);
                            }
                            else
                            {
                                if (sp != "" && install == "1")
                                {
                                    dotNet.Add(subKeyName + " " + name + "  SP" + sp);
                                }
                                else if (install == "1")
                                {
                                    dotNet.Add(subKeyName + " " + name);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
