using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// Runs the app as run.sh does: the server stand-in on a free port of 127.0.0.1, every address
    /// of the app pointed at it, the phone host fed with the given commands; returns what the
    /// screen printed. Each session has its own data folder.
    /// </summary>
    public static class AppSession
    {
        /// <summary>
        /// The commands that sign in as TX1001, open the MDE 1215 BS6 job card and connect to the
        /// dongle of the vehicle stand-in on 127.0.0.1.
        /// </summary>
        public static readonly string[] Connect =
        {
            "type txtUserId TX1001", "tap Sign In", "pick gen/2026-12-15/151226061234/000001", "wait 2",
            "tap BtnDiscoverDongle", "wait 12", "tap OK", "type txtIpAddress 127.0.0.1", "tap BtnConnectDongle", "wait 5"
        };

        /// <summary>
        /// Runs the app as <see cref="Run"/> does with the vehicle stand-in (stubs/Vehicle) and its dongle
        /// on 127.0.0.1 beside it, the vehicle read from the given data file, or its own when null.
        /// Tests that use it belong to <see cref="FakeDongle.Collection"/>: the dongle's ports are fixed.
        /// </summary>
        public static string RunOnVehicle(string vehicleData, params string[] commands)
        {
            var arguments = "--address 127.0.0.1" + (vehicleData == null ? string.Empty : " --data \"" + vehicleData + "\"");
            var info = new ProcessStartInfo("dotnet", "\"" + VehicleDll + "\" " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (var vehicle = Process.Start(info))
            {
                try
                {
                    vehicle.OutputDataReceived += (sender, e) => { };
                    vehicle.BeginOutputReadLine();
                    WaitForPort(27015, vehicle);
                    return Run(commands);
                }
                finally
                {
                    vehicle.Kill(true);
                    vehicle.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Runs the app as <see cref="RunOnVehicle"/> does, on the vehicle stand-in's own data file as the given
        /// change leaves it, written to a file of this session's own.
        /// </summary>
        public static string RunOnChangedVehicle(Func<string, string> change, params string[] commands)
        {
            var vehicle = Path.Combine(Path.GetTempPath(), "vehicle-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(vehicle, change(File.ReadAllText(Path.Combine(Root(), "stubs", "Vehicle", "Data", "vehicle.json"))));
            try
            {
                return RunOnVehicle(vehicle, commands);
            }
            finally
            {
                File.Delete(vehicle);
            }
        }

        [ThreadStatic]
        private static string serverLogOfThisThread;

        /// <summary>The culture (LC_ALL) that the app and the server stand-in of this thread's sessions run in; the machine's own when null.</summary>
        [ThreadStatic]
        public static string Culture;

        /// <summary>What the server stand-in of the last session of this thread printed (the records it took).</summary>
        public static string ServerLog => serverLogOfThisThread;

        public static string Run(params string[] commands)
        {
            var root = Root();
            var configuration = Configuration();
            var backendDll = Path.Combine(root, "stubs", "Backend", "bin", configuration, "net10.0", "Backend.dll");
            var hostDll = Path.Combine(root, "host", "bin", configuration, "net10.0", "BeldaRen.Host.dll");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var baseUrl = "http://127.0.0.1:" + port;

            var dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "beldaren-test-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var backend = Start(backendDll, "--urls " + baseUrl, dataFolder, baseUrl, port))
            {
                var serverLog = new System.Text.StringBuilder();
                backend.OutputDataReceived += (sender, e) => { lock (serverLog) serverLog.AppendLine(e.Data); };
                backend.BeginOutputReadLine();
                try
                {
                    WaitForPort(port, backend);
                    using (var host = Start(hostDll, string.Empty, dataFolder, baseUrl, port))
                    {
                        var output = new System.Text.StringBuilder();
                        host.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                        host.ErrorDataReceived += (sender, e) => { };
                        host.BeginOutputReadLine();
                        host.BeginErrorReadLine();
                        foreach (var command in commands.Concat(new[] { "quit" }))
                        {
                            host.StandardInput.WriteLine(command);
                        }

                        host.StandardInput.Close();
                        if (!host.WaitForExit(240000))
                        {
                            host.Kill(true);
                        }

                        host.WaitForExit();
                        lock (output) return output.ToString();
                    }
                }
                finally
                {
                    backend.Kill(true);
                    backend.WaitForExit();
                    lock (serverLog) serverLogOfThisThread = serverLog.ToString();
                    Directory.Delete(dataFolder, true);
                }
            }
        }

        /// <summary>The repository's root folder, where BeldaRen.sln is.</summary>
        public static string Root()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BeldaRen.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            return root;
        }

        /// <summary>The configuration built: the test assembly lies in tests/bin/&lt;configuration&gt;/&lt;framework&gt;/.</summary>
        /// <summary>The vehicle stand-in (stubs/Vehicle) as built with these tests.</summary>
        public static string VehicleDll => Path.Combine(Root(), "stubs", "Vehicle", "bin", Configuration(), "net10.0", "Vehicle.dll");

        private static string Configuration()
        {
            return new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
        }

        private static Process Start(string dll, string arguments, string dataFolder, string baseUrl, int port)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.Environment["BELDAREN_DATA"] = dataFolder;
            info.Environment["BELDAREN_API_URL"] = baseUrl + "/api/v1/";
            info.Environment["BELDAREN_GD_API_URL"] = baseUrl + "/api/v1/";
            info.Environment["BELDAREN_GDPROXY_URL"] = baseUrl + "/gd-proxy-api/v1/";
            foreach (var name in new[] { "APPROVALS", "TICKETS", "DIAGNOSTICS", "PINGFEDERATE", "PINGACCESS" })
            {
                info.Environment["BELDAREN_" + name + "_URL"] = baseUrl;
            }

            info.Environment["BELDAREN_FIDO_URL"] = baseUrl + "/Fido.Server";
            info.Environment["BELDAREN_REACHABLE_HOST"] = "127.0.0.1:" + port;
            if (Culture != null)
            {
                info.Environment["LC_ALL"] = Culture;
            }

            return Process.Start(info);
        }

        /// <summary>
        /// What the screen printed after a command (its first run, or its last), up to the next command.
        /// </summary>
        public static string After(string screen, string command, bool last = false)
        {
            var rest = From(screen, command, last);
            var end = rest.IndexOf(Environment.NewLine + "> ", StringComparison.Ordinal);
            return end < 0 ? rest : rest.Substring(0, end);
        }

        /// <summary>
        /// What the screen printed after a command (its first run, or its last), to the end of the session.
        /// </summary>
        public static string From(string screen, string command, bool last = false)
        {
            var start = last ? screen.LastIndexOf(command + Environment.NewLine, StringComparison.Ordinal) : screen.IndexOf(command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "The command " + command + " is not on the screen.");
            return screen.Substring(start + command.Length);
        }

        /// <summary>
        /// What the screen printed after a command's first run, up to the first run of the given later command.
        /// </summary>
        public static string Between(string screen, string command, string next)
        {
            var rest = From(screen, command);
            return rest.Substring(0, rest.IndexOf(next, StringComparison.Ordinal));
        }

        internal static void WaitForPort(int port, Process server)
        {
            for (var i = 0; i < 600 && !server.HasExited; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("The server stand-in did not start.");
        }
    }
}
