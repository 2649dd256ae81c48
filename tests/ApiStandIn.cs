using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Optimizer.Infrastructure.Contracts.Services;
using SeltaTra.Infrastructure.Models.Api;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The API server stand-in (bin/ApiServer.exe) run under mono as a child process on 127.0.0.1, with a temp data
    /// folder. One port for the whole test run: ApiService's HttpClient is static and keeps the base address of its
    /// first request, so every test class that makes ApiService send joins the "ApiServer" collection.
    /// ApiService keeps unsent telemetry under "%localappdata%", which only Windows defines: here it points at a
    /// temp folder.
    /// </summary>
    public sealed class ApiStandIn : IDisposable
    {
        private static readonly int Port = FreePort();
        private Process process;

        public ApiStandIn()
        {
            DataFolder = Parts.TempFolder();
            LocalAppData = Parts.TempFolder();
            Environment.SetEnvironmentVariable("localappdata", LocalAppData);
            Start();
        }

        public string DataFolder { get; }

        public string LocalAppData { get; }

        public string BaseAddress => $"http://127.0.0.1:{Port}/api/";

        /// <summary>The named parts with the ApiService and the services it imports, the ApiSettings setting pointing
        /// at this stand-in.</summary>
        public CompositionContainer Compose(params string[] parts)
        {
            var container = Parts.Compose(new[] { "LoggingService", "OperatingSystemInformationService", "SettingsService", "ApiService" }
                .Concat(parts).ToArray());
            container.GetExportedValue<ISettingsService>().SaveSettingsForType(new ApiSettings { ApiBaseAddress = BaseAddress });
            return container;
        }

        /// <summary>The named folder under the data folder, emptied.</summary>
        public string EmptyFolder(string name)
        {
            var folder = Path.Combine(DataFolder, name);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Start()
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(ApiStandIn).Assembly.Location), "ApiServer.exe");
            var listening = new ManualResetEventSlim();
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono",
                    $"\"{exe}\" --prefix {BaseAddress} --data \"{DataFolder}\" --parent {Process.GetCurrentProcess().Id}")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            process.OutputDataReceived += (s, e) => listening.Set();
            process.ErrorDataReceived += (s, e) => { };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)) || process.HasExited)
            {
                Stop();
                throw new InvalidOperationException("The API stand-in did not start.");
            }
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("ApiServer")]
    public class ApiServerCollection : ICollectionFixture<ApiStandIn>
    {
    }
}
