using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Downloader
{
    internal static class Program
    {
        public static readonly string InstallerUrl = ConfigurationManager.AppSettings["InstallerUrl"];
        public const string ProductName = "BelvoTo";
        public const string ProductVersion = "1.0.0.0";
        public static readonly string DotNetFramework451Url = ConfigurationManager.AppSettings["DotNetFramework451Url"] ?? "http://203.0.113.10/NDP451-KB2858728-x86-x64-AllOS-ENU.exe";

        private const string APPGUID = "DD508370-31EB-4AC3-BE0D-58FBCBCD7BF9";

        private static string bandwidth = string.Empty;

        public static ApplicationData applicationData = null;
        public static string jsonFile = string.Empty;
        public static bool haxmInstalled = false;
        public static string haxmData = string.Empty;
        public static string virtualizationData = string.Empty;
        public static string sUrl = string.Empty;
        public static string installId = Guid.NewGuid().ToString("N").ToUpper();
        public static string localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName);
        public static string localAppDataTempPath = Path.Combine(Path.GetTempPath(), ProductName + "_resume");
        public static string profileUserPath = Environment.GetEnvironmentVariable("USERPROFILE");
        public static string desktopUserPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        public static string hwid = string.Empty;
        public static bool isQuietMode = false;
        public static bool emulatorInstalled = false;
        public static bool is64OS = Wow.Is64BitOperatingSystem;
        public static int retryCount = 5;
        public static string gameJsonUrl;
        public static bool isVirtualizationEnabled;
        public static SysInfo sysInfo;

        public static volatile bool isMSIRunning = false;
        public static bool isMSINeedResume = false;

        public static string emulatorType = string.Empty;

        [STAThread]
        private static void Main(string[] args)
        {
            using (var mutex = new Mutex(false, $"Global\\{APPGUID}"))
            {
                gameJsonUrl = ConfigurationManager.AppSettings["GameUrl"].ToString();

                if (!string.IsNullOrEmpty(gameJsonUrl))
                {
                    jsonFile = Path.Combine(localAppDataPath, Path.GetFileName(gameJsonUrl));
                }

                emulatorType = ConfigurationManager.AppSettings["EmulatorType"].ToString();

                if (!mutex.WaitOne(0, false))
                {
                    try
                    {
                        using (var pipeClient = new NamedPipeClientStream("stop-downloader-pipe"))
                        {
                            pipeClient.Connect(1500);

                            if (pipeClient.ReadByte() == 1)
                            {
                                MessageBox.Show("BelvoToLauncher currently is installing. Please wait!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                while (pipeClient.ReadByte() != 1)
                                {
                                    Thread.Sleep(1000);
                                }
                            }
                            else
                            {
                                isMSINeedResume = true;
                                ResumeServiceManager.StopDownloader();
                            }
                        }
                    }
                    catch (TimeoutException e)
                    {
                        MessageBox.Show("Another instance already running!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Another instance already running!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                if (args.Length != 0)
                {
                    ArgsConfig(args);
                }

                if (!Initialization()) return;

                Application.ThreadException += MainForm.UIThreadException;
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ActionStatus.SendStatus(Status.GeneralError);
            ActionStatus.SendException(e.ExceptionObject as Exception);
            MessageBox.Show($"Exception: {(e.ExceptionObject as Exception).Message}. At: {(e.ExceptionObject as Exception).StackTrace}.", "Exception",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void ArgsConfig(string[] args)
        {
            if (!string.IsNullOrEmpty(args[0]) && args[0] == "/q")
            {
                isQuietMode = true;
                new Thread(() =>
                {
                    using (var pipeServer = new NamedPipeServerStream("stop-downloader-pipe"))
                    {
                        pipeServer.WaitForConnection();

                        if (isMSIRunning)
                        {
                            while (isMSIRunning)
                            {
                                Thread.Sleep(1000);
                                pipeServer.WriteByte(1);
                            }
                        }
                        else
                        {
                            pipeServer.WriteByte(0);
                        }
                    }
                })
                { IsBackground = true }.Start();
            }

            if (args.Length >= 2 && !string.IsNullOrEmpty(args[1]))
            {
                localAppDataTempPath = args[1];
            }

            if (args.Length >= 3 && !string.IsNullOrEmpty(args[2]))
            {
                profileUserPath = args[2];
            }

            if (args.Length >= 4 && !string.IsNullOrEmpty(args[3]))
            {
                desktopUserPath = args[3];
            }
        }

        private static bool Initialization()
        {
            int.TryParse(ConfigurationManager.AppSettings["RetryCount"], out retryCount);

            using (var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Google\Chrome\NativeMessagingHosts\mobi.game.launcher"))
            {
                if (regKey != null)
                {
                    emulatorInstalled = true;
                }
            }

            using (var regKey = Registry.LocalMachine.OpenSubKey(@"Software\Google\Chrome\NativeMessagingHosts\mobi.game.launcher"))
            {
                if (regKey != null)
                {
                    emulatorInstalled = true;
                }
            }

            if (!Directory.Exists(localAppDataPath))
            {
                Directory.CreateDirectory(localAppDataPath);
            }

            GenerateHWID();

            gameJsonUrl = ConfigurationManager.AppSettings["GameUrl"].ToString();

            isVirtualizationEnabled = IsVirtualizationEnabled();

            IsHaxmInstalled();

            ReadApplicationData(gameJsonUrl);

            ActionStatus.Initialize(installId, Application.ProductVersion, sUrl, isVirtualizationEnabled, hwid, emulatorType);
            ActionStatus.SendStatus(Status.DownloaderInitialization);

            if (!emulatorInstalled)
            {
                ResumeServiceManager.Start();
            }

            sysInfo = new SysInfo();
            ActionStatus.SendSysInfo(sysInfo.CPU, sysInfo.CPUUsage, sysInfo.OS, sysInfo.OSArchitecture,
                sysInfo.RAM, sysInfo.RAMFree, sysInfo.HDDFreeSpace, sysInfo.DotNetVersions, sysInfo.GPU,
                haxmData, virtualizationData, bandwidth);

            return true;
        }

        public static bool IsVirtualizationEnabled()
        {
            try
            {
                using (var process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;

                    process.StartInfo.FileName = Path.Combine(Application.StartupPath, "emulator-check.exe");
                    process.StartInfo.Arguments = "accel";
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();
                    virtualizationData = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();

                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                ActionStatus.SendException(e);
                return false;
            }
        }

        public static bool IsHaxmInstalled()
        {
            try
            {
                string result = string.Empty;

                using (var process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;

                    process.StartInfo.FileName = Path.Combine(Application.StartupPath, "haxm_check.exe");
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();
                    result = process.StandardOutput.ReadToEnd();
                    haxmData = result.Trim();
                    process.WaitForExit();
                }

                string[] entries = result.Split(new[] { "VT support -- ", "NX support -- " }, StringSplitOptions.RemoveEmptyEntries);

                bool value = entries.Length == 2;
                for (int i = 0; i < entries.Length; i++)
                {
                    value &= entries[i].Trim() == "yes";
                }

                return value;
            }
            catch (Exception e)
            {
                ActionStatus.SendException(e);
                return false;
            }
        }

        private static bool ReadApplicationData(string jsonUrl)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(new Uri(jsonUrl + "?q=" + new Random().Next()), jsonFile);
                }

                if (File.Exists(jsonFile))
                {
                    applicationData = JsonConvert.DeserializeObject<ApplicationData>(File.ReadAllText(jsonFile));
                    sUrl = applicationData.ReferrerUrl;

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                ActionStatus.Initialize(installId, Application.ProductVersion, sUrl, isVirtualizationEnabled, hwid, emulatorType);
                ActionStatus.SendException(new Exception($"Exception during read Application Data. Url: {jsonUrl}. {e.Message}"));
                if (MessageBox.Show("Exception during read Application Data.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                {
                    return false;
                }
            }
            return false;
        }

        private static void GenerateHWID()
        {
            string hwidFile = Path.Combine(localAppDataPath, "hwid.dat");

            try
            {
                if (File.Exists(hwidFile))
                {
                    hwid = File.ReadAllText(hwidFile);

                    if (string.IsNullOrEmpty(hwid))
                    {
                        hwid = HWID.Value().Replace("-", "");
                        File.WriteAllText(hwidFile, hwid);
                    }
                }
                else
                {
                    hwid = HWID.Value().Replace("-", "");
                    File.WriteAllText(hwidFile, hwid);
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
