using System.IO;
using System.IO.Pipes;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Downloader.Tests
{
    public class DownloaderTests
    {
        [Fact]
        public void StartDownloadsApplicationDataAndInstallsTheLauncher()
        {
            using (var run = new DownloaderRun())
            {
                Assert.Equal(0, run.Run());

                Assert.Equal(File.ReadAllText(Path.Combine(DownloaderRun.RepoRoot, "stubs", "www", "game.json")),
                    File.ReadAllText(Path.Combine(run.LocalAppData, "game.json")));
                Assert.Contains($"msiexec: installing {Path.Combine(run.LocalAppData, "BelvoToLauncher.msi")}", run.Output);
                Assert.Equal(new[] { "DownloaderInitialization", "DotNetFrameworkInstallation", "LauncherDownload", "LauncherInstallation", "LauncherInstalled" },
                    run.Statuses);

                var hwid = File.ReadAllText(Path.Combine(run.LocalAppData, "hwid.dat"));
                var sysInfo = run.Reports.Single(r => r["CPU"] != null);
                var initialization = run.Reports.First();
                Assert.Equal(32, hwid.Length);
                Assert.Equal(hwid, (string)sysInfo["Hwid"]);
                Assert.Equal((string)initialization["InstallId"], (string)sysInfo["InstallId"]);
                Assert.Equal("http://127.0.0.1:8765/referrer", (string)sysInfo["ReferrerUrl"]);

                // A second start makes the same id again, and finds .NET 4.5.1 that the first one installed.
                File.Delete(Path.Combine(run.LocalAppData, "hwid.dat"));
                Assert.Equal(0, run.Run());

                Assert.Equal(hwid, File.ReadAllText(Path.Combine(run.LocalAppData, "hwid.dat")));
                Assert.Equal(new[] { "DownloaderInitialization", "LauncherDownload", "LauncherInstallation", "LauncherInstalled" },
                    run.Statuses.Skip(5));
                Assert.NotEqual((string)initialization["InstallId"], (string)run.Reports.Last()["InstallId"]);
            }
        }

        [Fact]
        public void SysInfoReportCarriesThisMachineAndBothChecks()
        {
            using (var run = new DownloaderRun())
            {
                run.Run();
                var sysInfo = run.Reports.Single(r => r["CPU"] != null);

                Assert.Equal(Field("/proc/cpuinfo", "model name\t: "), (string)sysInfo["CPU"]);
                Assert.Equal(Field("/etc/os-release", "PRETTY_NAME=").Trim('"'), (string)sysInfo["OS"]);
                var memTotal = ulong.Parse(Field("/proc/meminfo", "MemTotal:").Trim().Split(' ')[0]);
                Assert.Equal(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:N1}GB", memTotal / (1024.0 * 1024.0)), (string)sysInfo["RAM"]);
                Assert.Matches(@"^VT support -- (yes|no)\nNX support -- (yes|no)$", (string)sysInfo["HaxmData"]);
                Assert.StartsWith("accel: ", (string)sysInfo["VirtualizationData"]);
            }
        }

        [Fact]
        public void StartGoesOnWhenTheStatisticsServerIsUnreachable()
        {
            using (var run = new DownloaderRun("StatusUrl", "http://127.0.0.1:1/status"))
            {
                Assert.Equal(0, run.Run());

                Assert.Contains("msiexec: installing", run.Output);
                Assert.Empty(run.Reports);
            }
        }

        [Fact]
        public void UnreachableInstallerIsTriedRetryCountTimesAndReported()
        {
            using (var run = new DownloaderRun("InstallerUrl", "http://127.0.0.1:8765/missing.msi", "RetryCount", "3"))
            {
                run.Start();
                DownloaderRun.WaitUntil(() => run.Reports.Any(r => ((string)r["Exception"] ?? "").Contains("missing.msi")));

                Assert.Equal(3, run.Requests.Count(r => r.Contains("GET /missing.msi")));
                Assert.DoesNotContain("LauncherInstallation", run.Statuses);
                Assert.DoesNotContain("msiexec", run.Output);
            }
        }

        [Fact]
        public void QuietModeAnswersThePipeWithZeroWhileNoInstallerRuns()
        {
            using (var run = new DownloaderRun())
            using (var pipeClient = new NamedPipeClientStream("stop-downloader-pipe"))
            {
                run.Start("/q", run.TempDir);
                pipeClient.Connect(30000);

                Assert.Equal(0, pipeClient.ReadByte());
            }
        }

        private static string Field(string file, string prefix)
        {
            return File.ReadLines(file).First(l => l.StartsWith(prefix)).Substring(prefix.Length);
        }
    }
}
