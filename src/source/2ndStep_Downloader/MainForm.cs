using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Downloader
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            Text = Program.ProductName;
        }

        public static void UIThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ActionStatus.SendStatus(Status.GeneralError);
            ActionStatus.SendException(e.Exception);
            MessageBox.Show($"Exception: {e.Exception.Message}. At: {e.Exception.StackTrace}.", "Exception",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private async void MainForm_Shown(object sender, EventArgs e)
        {
            try
            {
                if (!Program.sysInfo.HasDotNetFramework451)
                {
                    ActionStatus.SendStatus(Status.DotNetFrameworkInstallation);
                    statusLabel.Text = "Installing .NET Framework 4.5.1...";
                    await RunAsync(await DownloadAsync(Program.DotNetFramework451Url), "/q /norestart");
                }

                ActionStatus.SendStatus(Status.LauncherDownload);
                statusLabel.Text = "Downloading the launcher...";
                string installerFile = null;
                for (int tryNumber = 1; installerFile == null; tryNumber++)
                {
                    try
                    {
                        installerFile = await DownloadAsync(Program.InstallerUrl);
                    }
                    catch (Exception) when (tryNumber < Program.retryCount)
                    {
                    }
                }

                ActionStatus.SendStatus(Status.LauncherInstallation);
                statusLabel.Text = "Installing the launcher...";
                Program.isMSIRunning = true;
                try
                {
                    int exitCode = await RunAsync("msiexec", $"/i \"{installerFile}\"");
                    if (exitCode != 0)
                    {
                        throw new Exception($"msiexec ended with code {exitCode}.");
                    }
                }
                finally
                {
                    Program.isMSIRunning = false;
                }

                ResumeServiceManager.Stop();
                ActionStatus.SendStatus(Status.LauncherInstalled);
            }
            catch (Exception ex)
            {
                ActionStatus.SendException(new Exception($"Exception during installing the launcher. Url: {Program.InstallerUrl}. {ex.Message}"));
                MessageBox.Show($"Exception during installing the launcher. {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            Close();
        }

        private async Task<string> DownloadAsync(string url)
        {
            var uri = new Uri(url);
            var file = Path.Combine(Program.localAppDataPath, Path.GetFileName(uri.LocalPath));

            using (var wc = new WebClient())
            {
                wc.DownloadProgressChanged += (s, e) => progressBar.Value = e.ProgressPercentage;
                await wc.DownloadFileTaskAsync(uri, file);
            }

            return file;
        }

        private static Task<int> RunAsync(string fileName, string arguments)
        {
            return Task.Run(() =>
            {
                using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            });
        }
    }
}
