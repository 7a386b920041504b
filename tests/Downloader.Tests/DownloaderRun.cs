using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Downloader.Tests
{
    // A copy of the built Downloader.exe with its own App.config settings, home folder and Mono registry,
    // run under Mono against stubs/server.py, whose reports and requests it collects.
    internal sealed class DownloaderRun : IDisposable
    {
        private static readonly string testBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public static readonly string RepoRoot = FindRepoRoot(testBin);

        private readonly string dir = Path.Combine(Path.GetTempPath(), "downloader-test-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;
        private readonly List<string> reports = new List<string>();
        private readonly List<string> requests = new List<string>();
        private readonly List<string> output = new List<string>();
        private Process downloader;

        public string AppDir => Path.Combine(dir, "app");
        public string LocalAppData => Path.Combine(dir, "home", ".local", "share", "BelvoTo");
        public string TempDir => Path.Combine(dir, "resume");
        public string Output { get { lock (output) return string.Join("\n", output); } }

        public DownloaderRun(params string[] settings)
        {
            var bin = Path.Combine(RepoRoot, "src", "source", "2ndStep_Downloader", "bin", new DirectoryInfo(testBin).Parent.Name, "net48");
            Directory.CreateDirectory(AppDir);
            foreach (var file in Directory.GetFiles(bin))
            {
                File.Copy(file, Path.Combine(AppDir, Path.GetFileName(file)));
            }

            var configFile = Path.Combine(AppDir, "Downloader.exe.config");
            var config = XDocument.Load(configFile);
            for (int i = 0; i < settings.Length; i += 2)
            {
                config.Descendants("add").Single(a => (string)a.Attribute("key") == settings[i]).SetAttributeValue("value", settings[i + 1]);
            }
            config.Save(configFile);

            server = StartProcess("python3", Path.Combine(RepoRoot, "stubs", "server.py"), reports, requests);
            WaitUntil(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8765)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        public IReadOnlyList<JObject> Reports { get { lock (reports) return reports.Select(JObject.Parse).ToList(); } }

        public IReadOnlyList<string> Statuses => Reports.Select(r => (string)r["Status"]).Where(s => s != null).ToList();

        public IReadOnlyList<string> Requests { get { lock (requests) return requests.ToList(); } }

        public void Start(params string[] args)
        {
            downloader = StartProcess("mono", "Downloader.exe " + string.Join(" ", args), output, output);
        }

        // Starts Downloader.exe and waits for it to end; returns its exit code.
        public int Run(params string[] args)
        {
            Start(args);
            Xunit.Assert.True(downloader.WaitForExit(60000), "Downloader.exe did not end within a minute. Output: " + Output);
            return downloader.ExitCode;
        }

        public static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; !condition(); i++)
            {
                Xunit.Assert.True(i < 600, "Timed out waiting.");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            foreach (var process in new[] { downloader, server }.Where(p => p != null && !p.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(dir, true);
        }

        private Process StartProcess(string fileName, string arguments, List<string> lines, List<string> errors)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDir
            };
            info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            info.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot, "stubs") + ":" + info.EnvironmentVariables["PATH"];

            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) => Collect(lines, e.Data);
            process.ErrorDataReceived += (s, e) => Collect(errors, e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void Collect(List<string> lines, string line)
        {
            if (line != null)
            {
                lock (lines) lines.Add(line);
            }
        }

        private static string FindRepoRoot(string path)
        {
            while (!Directory.Exists(Path.Combine(path, "stubs")))
            {
                path = Path.GetDirectoryName(path);
            }
            return path;
        }
    }
}
