// Stands in for the Vocom II dongle (VCI) and the vehicle behind it: starts the dongle's RP1210 listeners, its web service and its SLP announcements.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Vehicle
{
    /// <summary>
    /// Takes each setting from its command-line option, else its environment variable, else a
    /// default. Then it loads the vehicle data and starts the RP1210 listeners, the web service
    /// (only logging if it cannot start) and, when a target is given, SLP announcements, and waits
    /// for Ctrl+C or process exit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string Setting(string option, string variable, string fallback)
            {
                int index = Array.IndexOf(args, option);
                if (index >= 0 && index + 1 < args.Length)
                {
                    return args[index + 1];
                }

                string value = Environment.GetEnvironmentVariable(variable);
                return string.IsNullOrEmpty(value) ? fallback : value;
            }

            var address = IPAddress.Parse(Setting("--address", "VEHICLE_ADDRESS", "127.0.0.1"));
            int port = int.Parse(Setting("--port", "VEHICLE_PORT", "27015"));
            int tlsPort = int.Parse(Setting("--tls-port", "VEHICLE_TLS_PORT", "15027"));
            int httpPort = int.Parse(Setting("--http-port", "VEHICLE_HTTP_PORT", "80"));
            string dataFile = Setting("--data", "VEHICLE_DATA", Path.Combine(AppContext.BaseDirectory, "Data", "vehicle.json"));
            string slpTarget = Setting("--slp-target", "VEHICLE_SLP_TARGET", string.Empty);
            string announcedAddress = Setting("--announce-address", "VEHICLE_ANNOUNCE_ADDRESS", address.ToString());

            var data = VehicleData.Load(dataFile);
            var bus = new CanBus(data);
            var dongle = new DongleServer(data, bus);
            dongle.Listen(new IPEndPoint(address, port), false);
            dongle.Listen(new IPEndPoint(address, tlsPort), true);
            try
            {
                new DongleWebService(data.Dongle, dongle, address.ToString()).Listen(httpPort);
            }
            catch (HttpListenerException e)
            {
                Console.WriteLine($"The dongle's web service is not started on port {httpPort}: {e.Message}");
            }

            Console.WriteLine($"Vehicle {data.Vin}: dongle {data.Dongle.SerialNumber} on {address} (RP1210 {port}, TLS {tlsPort}, web service {httpPort}), ECUs {string.Join(", ", data.Ecus.ConvertAll(e => e.Name))}");

            if (slpTarget.Length > 0)
            {
                new SlpAnnouncer(data.Dongle, IPAddress.Parse(announcedAddress), IPEndPoint.Parse(slpTarget), dongle).Start();
                Console.WriteLine($"SLP announcements of {announcedAddress} to {slpTarget}");
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            return 0;
        }
    }
}
