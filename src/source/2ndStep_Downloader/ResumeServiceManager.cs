using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Downloader
{
    internal static class ResumeServiceManager
    {
        private static string installUtillPath = string.Empty;
        private static string installUtillFramework2Path = @"C:\Windows\Microsoft.NET\Framework\v2.0.50727\InstallUtil.exe";
        private static string installUtillFramework2x64Path = @"C:\Windows\Microsoft.NET\Framework64\v2.0.50727\InstallUtil.exe";
        private static string installUtillFramework4Path = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\InstallUtil.exe";
        private static string installUtillFramework4x64Path = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\InstallUtil.exe";
        private static string resumeServicePath = string.Empty;
        private static string localAppDataTempPath = string.Empty;
        private static string downloaderExePath = string.Empty;
        private static string profileUserPath = string.Empty;
        private static string desktopUserPath = string.Empty;
        private static System.Diagnostics.ProcessStartInfo installUtillInfo;
        private static ServiceController ctl;
        private static string serviceName = "BelvoToLauncherResume";
        private static string tryCountPath = string.Empty;
        private static string[] serviceStartParams = new string[] { };
        private static int initTryCount = 5;
        private static int tryCount = 0;
        private static bool isResume = false;

        static ResumeServiceManager()
        {
            isResume = Program.isQuietMode;
            localAppDataTempPath = Program.localAppDataTempPath;
            tryCountPath = Path.Combine(localAppDataTempPath, "trycounts.dat");
            resumeServicePath = Path.Combine(localAppDataTempPath, "ResumeService.exe");
            var downloaderName = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            downloaderExePath = Path.Combine(localAppDataTempPath, downloaderName);
            profileUserPath = Program.profileUserPath;
            desktopUserPath = Program.desktopUserPath;

            if (Program.is64OS)
            {
                if (File.Exists(installUtillFramework2x64Path))
                {
                    installUtillPath = installUtillFramework2x64Path;
                }

                if (File.Exists(installUtillFramework4x64Path))
                {
                    installUtillPath = installUtillFramework4x64Path;
                }
            }
            else
            {
                if (File.Exists(installUtillFramework2Path))
                {
                    installUtillPath = installUtillFramework2Path;
                }

                if (File.Exists(installUtillFramework4Path))
                {
                    installUtillPath = installUtillFramework4Path;
                }
            }

            installUtillInfo = new System.Diagnostics.ProcessStartInfo();
            installUtillInfo.FileName = installUtillPath;
            installUtillInfo.CreateNoWindow = true;
            installUtillInfo.UseShellExecute = false;
            serviceStartParams = new[] { downloaderExePath, localAppDataTempPath, profileUserPath, desktopUserPath };
        }

        public static void Start()
        {
            isResume = Program.isQuietMode;

            if (!string.IsNullOrEmpty(installUtillPath))
            {
                if (isResume)
                {
                    tryCount = GetTryCounts();
                    tryCount--;

                    if (tryCount > 0)
                    {
                        SetTryCounts(tryCount);
                        RestartService();
                    }
                    else
                    {
                        StopService();
                    }
                }
                else
                {
                    ctl = GetService();

                    if (ctl != null)
                    {
                        Stop();
                    }

                    if (CopyFiles())
                    {
                        StartService();
                    }
                }
            }
        }

        public static void Stop()
        {
            isResume = Program.isQuietMode;

            if (!string.IsNullOrEmpty(installUtillPath))
            {
                StopService();
            }

            DeleteFiles(isResume);
        }

        public static bool StopDownloader()
        {
            try
            {
                ctl = GetService();

                if (ctl != null)
                {
                    ctl.ExecuteCommand(128);

                    ctl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                ActionStatus.SendException(new Exception($"Exception during stopping Downloader in quiet mode. {e.Message}"));
                return false;
            }
        }

        private static void StartService()
        {
            try
            {
                installUtillInfo.Arguments = $"\"{resumeServicePath}\"";
                using (var prcs = System.Diagnostics.Process.Start(installUtillInfo))
                {
                    prcs.WaitForExit(1000 * 60);
                }

                ctl = GetService();
                if (ctl != null)
                {
                    ctl.Start(serviceStartParams);
                }
            }
            catch (Exception e)
            {
                ActionStatus.SendException(new Exception($"Exception during starting ResumeService. {e.Message}"));
            }
        }

        private static void StopService()
        {
            try
            {

                ctl = GetService();

                if (ctl != null)
                {
                    if (ctl.Status != ServiceControllerStatus.Stopped)
                    {
                        ctl.Stop();

                        ctl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                    }

                    installUtillInfo.Arguments = $"/u \"{resumeServicePath}\"";
                    using (var prcs = System.Diagnostics.Process.Start(installUtillInfo))
                    {
                        prcs.WaitForExit(1000 * 60);
                    }
                }
            }
            catch (Exception e)
            {
                ActionStatus.SendException(new Exception($"Can't stop ResumeService. {e.Message}"));
                try
                {
                    var procStartInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", $"/c sc delete \"{serviceName}\"");
                    procStartInfo.CreateNoWindow = true;
                    procStartInfo.UseShellExecute = false;
                    using (System.Diagnostics.Process.Start(procStartInfo)) { }
                }
                catch (Exception ex)
                {
                    ActionStatus.SendException(new Exception($"Can't stop ResumeService. {ex.Message}"));
                }
            }
        }

        private static void RestartService()
        {
            try
            {
                ctl = GetService();

                if (ctl != null)
                {
                    if (ctl.Status != ServiceControllerStatus.Stopped)
                    {
                        ctl.Stop();

                        ctl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                    }

                    ctl.Start(serviceStartParams);
                }
                else
                {
                    StartService();
                }
            }
            catch (Exception e)
            {
                ActionStatus.SendException(new Exception($"Can't restart ResumeService. {e.Message}"));
            }
        }

        private static bool CopyFiles()
        {
            var currentDir = Directory.GetCurrentDirectory();

            try
            {
                if (!Directory.Exists(localAppDataTempPath))
                {
                    Directory.CreateDirectory(localAppDataTempPath);
                }

                if (Directory.Exists(currentDir))
                {
                    var files = Directory.GetFiles(currentDir, "*.*", SearchOption.AllDirectories);

                    foreach (var file in files)
                    {
                        File.Copy(file, Path.Combine(localAppDataTempPath, Path.GetFileName(file)), true);
                    }
                }

                File.WriteAllText(tryCountPath, initTryCount.ToString());

                return true;
            }
            catch (Exception e)
            {
                ActionStatus.SendException(new Exception($"Exception during copying files for ResumeService. From '{currentDir}' to '{localAppDataTempPath}'. {e.Message}"));
                return false;
            }
        }

        private static void DeleteFiles(bool delay)
        {
            if (System.IO.Directory.Exists(localAppDataTempPath))
            {
                var delDirBatchTemp = Path.Combine(Path.GetTempPath(), "deleteresume.bat");

                if (File.Exists(delDirBatchTemp))
                {
                    File.Delete(delDirBatchTemp);
                }

                if (delay)
                {
                    var delDirFile = string.Empty;

                    delDirFile += "@ECHO OFF" + "\n";
                    delDirFile += "ping 127.0.0.1 -n 10 > nul" + "\n";
                    delDirFile += $"echo j | rd /S /Q \"{localAppDataTempPath}\"{Environment.NewLine}";
                    delDirFile += $"echo j | del \"{delDirBatchTemp}\"";

                    File.WriteAllText(delDirBatchTemp, delDirFile);

                    System.Diagnostics.Process.Start(delDirBatchTemp);
                }
                else
                {
                    try
                    {
                        Directory.Delete(localAppDataTempPath, true);
                    }
                    catch (Exception e)
                    {
                        ActionStatus.SendException(new Exception($"Exception during deleting files for ResumeService. Path '{localAppDataTempPath}'. {e.Message}"));
                    }
                }
            }
        }
        private static int GetTryCounts()
        {
            if (File.Exists(tryCountPath))
            {
                try
                {
                    int count;
                    int.TryParse(File.ReadAllText(tryCountPath), out count);
                    return count;
                }
                catch (Exception e)
                {
                    return 0;
                }
            }

            return 0;
        }

        private static void SetTryCounts(int count)
        {
            if (count > 0 && File.Exists(tryCountPath))
            {
                try
                {
                    File.WriteAllText(tryCountPath, count.ToString());
                }
                catch (Exception e)
                {

                }
            }
        }

        private static ServiceController GetService()
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
        }
    }
}
