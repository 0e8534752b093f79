// Stands in for the maker's product and software databases behind the gateway: reference data from Data/products.json, software.json and apci-online.json, and what the services change in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend.Gateway
{
    public class GatewayData
    {
        private static readonly JsonDocumentOptions FileOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };

        /// <summary>Per ECU name: node name (family, type, position), security constant and access levels.</summary>
        public JsonObject Ecus { get; private set; }

        /// <summary>The vehicles as they stand now; reported programming and parameters change them.</summary>
        public List<JsonObject> Products { get; private set; }

        public List<JsonObject> Software { get; private set; }
        public List<JsonObject> Kits { get; private set; }

        /// <summary>The service campaigns: number, description and operations (ECU, software it brings).</summary>
        public List<JsonObject> Campaigns { get; private set; }

        /// <summary>The dongle's firmware packages: device variant, version and file.</summary>
        public List<JsonObject> VciPackages { get; private set; }
        public JsonObject OnlineTexts { get; private set; }
        public string SoftwareFolder { get; private set; }

        /// <summary>Product history sessions by id: the product reference, open or closed, and the reports received.</summary>
        public ConcurrentDictionary<string, JsonObject> HistorySessions { get; } = new ConcurrentDictionary<string, JsonObject>();

        /// <summary>Fault readouts and clears of the common session service, by chassis reference.</summary>
        public ConcurrentDictionary<string, List<JsonObject>> FaultReports { get; } = new ConcurrentDictionary<string, List<JsonObject>>();

        /// <summary>How many downloads of each software file have been started.</summary>
        public ConcurrentDictionary<string, int> Transfers { get; } = new ConcurrentDictionary<string, int>();

        public static GatewayData Load(string folder)
        {
            var products = Read(folder, "products.json");
            var software = Read(folder, "software.json");
            return new GatewayData
            {
                Ecus = products["ecus"].AsObject(),
                Products = products["products"].AsArray().OfType<JsonObject>().ToList(),
                Software = software["software"].AsArray().OfType<JsonObject>().ToList(),
                Kits = software["kits"].AsArray().OfType<JsonObject>().ToList(),
                Campaigns = software["campaigns"].AsArray().OfType<JsonObject>().ToList(),
                VciPackages = software["vci_packages"].AsArray().OfType<JsonObject>().ToList(),
                OnlineTexts = Read(folder, "apci-online.json").AsObject(),
                SoftwareFolder = Path.Combine(folder, "software")
            };
        }

        private static JsonNode Read(string folder, string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name)), null, FileOptions);
        }

        /// <summary>
        /// The product of a contract ProductId ({ChassisId: {Series, Number}, Vin}): the chassis
        /// series compares without padding and the number as a number; else the VIN.
        /// </summary>
        public JsonObject FindProduct(JsonNode productId)
        {
            var chassis = productId?["ChassisId"] ?? productId?["chassisId"];
            var series = ((string)(chassis?["Series"] ?? chassis?["chassisSeries"]))?.Trim();
            var number = (string)(chassis?["Number"] ?? chassis?["chassisNumber"]);
            var vin = (string)(productId?["Vin"] ?? productId?["vin"]);
            return Products.FirstOrDefault(p =>
                series != null && int.TryParse(number, out var n) &&
                string.Equals((string)p["chassis_series"], series, StringComparison.OrdinalIgnoreCase) && int.Parse((string)p["chassis_number"]) == n)
                ?? Products.FirstOrDefault(p => !string.IsNullOrEmpty(vin) && (string)p["vin"] == vin);
        }

        /// <summary>The chassis reference "SERIE000NNN" the common session service files faults under.</summary>
        public static string ChassisReference(JsonObject product)
        {
            return ((string)product["chassis_series"]).PadRight(5) + ((string)product["chassis_number"]).PadLeft(6, '0');
        }

        /// <summary>The ECU name of a contract node id ({NodeName: {Family, Type, Position}}); null when no ECU has it.</summary>
        public string EcuOf(JsonNode nodeId)
        {
            var name = nodeId?["NodeName"];
            return name == null ? null : Ecus.Where(e =>
                (int)e.Value["family"] == (int)name["Family"] && (int)e.Value["type"] == (int)name["Type"] && (int)e.Value["position"] == (int)name["Position"])
                .Select(e => e.Key).FirstOrDefault();
        }

        public JsonObject FindSoftware(string partNumber)
        {
            return Software.FirstOrDefault(s => (string)s["part_number"] == partNumber);
        }

        /// <summary>
        /// The ECU that a part number belongs to: a vehicle's ECU with that hardware or software
        /// now, or a catalogued software or the hardware it runs on.
        /// </summary>
        public string EcuOfPart(string partNumber)
        {
            var node = Products.SelectMany(p => p["nodes"].AsArray().OfType<JsonObject>())
                .FirstOrDefault(n => (string)n["hardware"] == partNumber || (string)n["software"] == partNumber);
            if (node != null)
            {
                return (string)node["ecu"];
            }

            var software = Software.FirstOrDefault(s => (string)s["part_number"] == partNumber || s["hardware"].AsArray().Any(h => (string)h == partNumber));
            return (string)software?["ecu"];
        }

        /// <summary>
        /// The security-access key of an ECU for a seed: key[i] = seed[i] XOR c[i mod 4], where c is
        /// the ECU's four-byte security_constant (hex, most significant byte first) in
        /// products.json. The vehicle stand-in checks keys with the same function.
        /// </summary>
        public static byte[] SecurityKey(string securityConstant, byte[] seed)
        {
            var constant = BitConverter.GetBytes(uint.Parse(securityConstant, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(constant);
            }

            return seed.Select((b, i) => (byte)(b ^ constant[i % 4])).ToArray();
        }

        /// <summary>CRC-32 (IEEE 802.3, reflected, polynomial 0xEDB88320) as the Fido client checks it.</summary>
        public static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }

            return ~crc;
        }
    }
}
