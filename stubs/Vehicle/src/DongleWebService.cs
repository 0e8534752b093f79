// Stands in for the Vocom II dongle's own web service (HTTP, port 80 on the dongle) that Torronix.Apis.VciService's DeviceInquirer, VciConfiguration and VciUpdateService call: files put on it, then operations posted as plain text to its root (GetStatusEx, SetConfiguration <file>, RunUpdate <file>, Reboot).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Vehicle
{
    /// <summary>
    /// Runs an HTTP listener on one background thread that takes requests one after another. Each
    /// request goes to Serve under a lock on the file table, and the status and text answer are
    /// written back. A PUT stores the uploaded bytes under their path. A POST to the root names an
    /// operation: SetConfiguration and RunUpdate each use up a stored file and record a pending
    /// name or firmware version, and a later Reboot copies those pending values onto the shared
    /// DongleData and clears them.
    /// </summary>
    public class DongleWebService
    {
        private readonly DongleData dongle;
        private readonly DongleServer server;
        private readonly string address;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private string pendingName;
        private string pendingFirmware;

        public DongleWebService(DongleData dongle, DongleServer server, string address)
        {
            this.dongle = dongle;
            this.server = server;
            this.address = address;
        }

        public void Listen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{address}:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    int status;
                    string answer;
                    lock (files)
                    {
                        (status, answer) = Serve(context.Request);
                    }

                    Console.WriteLine($"Dongle web service: {context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
                    byte[] body = Encoding.ASCII.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true, Name = "Dongle web service" }.Start();
        }

        /// <summary>
        /// PUT keeps a file under its name (201). POST to the root runs an operation: GetStatusEx answers "202" with the
        /// dongle's state as (key=value) fields; SetConfiguration takes the configuration file's DeviceName=(hex of the
        /// UTF-8 name) and RunUpdate the firmware package (a zip whose package.ini names PackageVersion and DeviceVariant)
        /// for the next Reboot, which applies them.
        /// </summary>
        private (int Status, string Answer) Serve(HttpListenerRequest request)
        {
            string name = request.Url.AbsolutePath.TrimStart('/');
            var content = new MemoryStream();
            request.InputStream.CopyTo(content);
            if (request.HttpMethod == "PUT" && name.Length > 0)
            {
                files[name] = content.ToArray();
                return (201, "Created");
            }

            string[] operation = Encoding.ASCII.GetString(content.ToArray()).Trim().Split(' ', 2);
            if (request.HttpMethod != "POST" || name.Length > 0)
            {
                return (405, "Method not allowed");
            }

            byte[] file = null;
            if ((operation[0] == "SetConfiguration" || operation[0] == "RunUpdate") && (operation.Length < 2 || !files.Remove(operation[1], out file)))
            {
                return (404, "No such file");
            }

            switch (operation[0])
            {
                case "GetStatusEx":
                    return (200, $"202 Status\r\n(SerialNumber={dongle.SerialNumber})(DeviceId={dongle.SerialNumber})(DeviceName={dongle.Name})" +
                        $"(DeviceVariant={dongle.Variant})(DeviceStatus={(server.InUse ? "Diagnosis" : "Idle")})(ConnectionType=Infra)(IP={address})(SF2 Version={dongle.Firmware})");
                case "SetConfiguration":
                    var settings = Settings(Encoding.UTF8.GetString(file));
                    if (!settings.TryGetValue("DeviceName", out string hex))
                    {
                        return (400, "No known setting");
                    }

                    pendingName = Encoding.UTF8.GetString(Convert.FromHexString(hex));
                    return (200, "OK");
                case "RunUpdate":
                    using (var zip = new ZipArchive(new MemoryStream(file)))
                    {
                        var entry = zip.GetEntry("package.ini");
                        var package = entry == null ? new Dictionary<string, string>() : Settings(new StreamReader(entry.Open()).ReadToEnd());
                        if (!package.TryGetValue("PackageVersion", out string version) || !package.TryGetValue("DeviceVariant", out string variant) || variant != dongle.Variant.ToString())
                        {
                            return (400, "Not a package for this dongle");
                        }

                        pendingFirmware = version;
                    }

                    return (200, "OK");
                case "Reboot":
                    dongle.Name = pendingName ?? dongle.Name;
                    dongle.Firmware = pendingFirmware ?? dongle.Firmware;
                    pendingName = pendingFirmware = null;
                    Console.WriteLine($"Dongle rebooted: {dongle.Name}, firmware {dongle.Firmware}");
                    return (200, "OK");
                default:
                    return (400, "Unknown operation");
            }
        }

        private static Dictionary<string, string> Settings(string text)
        {
            return text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim().Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }
    }
}
