// Stands in for the maker's NAMS embedded-software service (map/nams/v3/api/EmbeddedSoftware/…): product configuration, the campaigns open for a product, software orders and reports of programming and parameter changes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class NamsApi
    {
        [Flags]
        private enum Content
        {
            General = 1,
            Nodes = 2,
            Variants = 4
        }

        public static void Map(IEndpointRouteBuilder gateway, GatewayData data)
        {
            // Software orders by job id: the product, the kit or campaign (and the product's list it goes on once applied) and the software per ECU they were ordered for, until their programming is reported.
            var orders = new ConcurrentDictionary<string, (JsonObject Product, string AppliedList, string Applied, List<(string Ecu, string Software)> Software)>();
            var nams = gateway.MapGroup("/nams/v3/api/EmbeddedSoftware");

            nams.MapPost("/GetProductConfiguration", async (HttpRequest request) =>
            {
                var message = await ReadMessage(request);
                var product = data.FindProduct(message["Body"]?["ProductId"]);
                if (product == null)
                {
                    return Error(400, "Product not found.", $"No product with product id {message["Body"]?["ProductId"]?.ToJsonString()}.");
                }

                var filter = ParseFilter(message["Body"]["ContentFilter"]);
                lock (product)
                {
                    return Answer(message, new JsonObject { ["Product"] = ProductJson(data, product, filter), ["LockedNodes"] = null });
                }
            });

            nams.MapPost("/OrderSoftware", async (HttpRequest request) =>
            {
                var message = await ReadMessage(request);
                var body = message["Body"];
                var product = data.FindProduct(body?["Product"]?["ProductId"]);
                if (product == null)
                {
                    return Error(400, "Product not found.", "The product of the order is not known.");
                }

                var type = (string)body["Operation"]?["Type"];
                var kitNumber = (string)body["Operation"]?["KitNo"];
                var campaignNumber = (string)body["Operation"]?["CampaignNo"];
                var packages = new JsonArray();
                var parameters = new JsonArray();
                var references = new JsonArray();
                var ordered = new List<(string Ecu, string Software)>();
                lock (product)
                {
                    List<(JsonObject Node, JsonObject Software)> targets;
                    if (type == "GenericUpdate")
                    {
                        var kit = data.Kits.FirstOrDefault(k => (string)k["kit_number"] == kitNumber);
                        if (kit == null)
                        {
                            return Error(443, "Kit not found.", $"There is no kit {kitNumber}.");
                        }

                        if (product["applied_kits"]?.AsArray().Any(k => (string)k == kitNumber) == true)
                        {
                            return Error(460, "Kit already applied.", $"Kit {kitNumber} is already applied to {GatewayData.ChassisReference(product)}.");
                        }

                        var node = Nodes(product).FirstOrDefault(n => (string)n["ecu"] == (string)kit["ecu"]);
                        if (node == null)
                        {
                            return Error(447, "Kit not applicable.", $"Kit {kitNumber} needs an {kit["ecu"]}, which this product does not have.");
                        }

                        targets = kit["software"] == null ? new List<(JsonObject, JsonObject)>() : new List<(JsonObject, JsonObject)> { (node, data.FindSoftware((string)kit["software"])) };
                        foreach (var parameter in kit["parameters"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                        {
                            parameters.Add(ParameterJson(data, parameter));
                        }
                    }
                    else if (type == "Campaign")
                    {
                        if (!OpenCampaigns(data, product).Any(c => (string)c["campaign_number"] == campaignNumber))
                        {
                            return Error(447, "Campaign not applicable.", $"Campaign {campaignNumber} is not open for {GatewayData.ChassisReference(product)}.");
                        }

                        targets = data.Campaigns.First(c => (string)c["campaign_number"] == campaignNumber)["operations"].AsArray()
                            .Select(o => (Nodes(product).First(n => (string)n["ecu"] == (string)o["ecu"]), data.FindSoftware((string)o["software"]))).ToList();
                    }
                    else if (type == "Update" || type == "Replace")
                    {
                        targets = new List<(JsonObject, JsonObject)>();
                        var requested = body["RequestedNodes"]?.AsArray().OfType<JsonObject>().ToList();
                        foreach (var asked in requested != null && requested.Any() ? requested : body["Product"]["Nodes"]?.AsArray().OfType<JsonObject>().ToList() ?? new List<JsonObject>())
                        {
                            var ecu = data.EcuOf(asked["NodeId"]);
                            var node = Nodes(product).FirstOrDefault(n => (string)n["ecu"] == ecu);
                            if (node == null)
                            {
                                continue;
                            }

                            // The hardware as the vehicle reports it (a replaced ECU brings its own), else as registered.
                            var hardware = ModulePart(asked, "MainHw") ?? (string)node["hardware"];
                            var software = data.Software.Where(s => (string)s["ecu"] == ecu && s["hardware"].AsArray().Any(h => (string)h == hardware))
                                .OrderByDescending(s => (string)s["part_number"]).FirstOrDefault();
                            if (software == null)
                            {
                                return Error(447, "No software for the hardware.", $"No {ecu} software runs on hardware {hardware}.");
                            }

                            if (type == "Replace" || (string)software["part_number"] != (ModulePart(asked, "Msw") ?? (string)node["software"]))
                            {
                                targets.Add((new JsonObject { ["ecu"] = ecu, ["hardware"] = hardware, ["serial_number"] = ModuleSerial(asked) ?? (string)node["serial_number"] }, software));
                            }
                        }
                    }
                    else
                    {
                        return Error(480, "Operation not offered.", $"Operation {type} {body["Operation"]?["CampaignNo"]} is not offered for this product.");
                    }

                    foreach (var (node, software) in targets)
                    {
                        var file = File.ReadAllBytes(Path.Combine(data.SoftwareFolder, (string)software["file"]));
                        var ecu = data.Ecus[(string)node["ecu"]];
                        var packageNode = NodeJson(data, (string)node["ecu"], (string)node["hardware"], (string)node["serial_number"], (string)software["part_number"]);
                        packages.Add(new JsonObject
                        {
                            ["Node"] = packageNode,
                            ["SoftwarePackageXml"] =
                                $"<SoftwarePackage HardwarePartNumber=\"{node["hardware"]}\" MaximumHardResetMs=\"5000\" MaximumCheckProgrammingDependenciesMs=\"10000\">" +
                                $"<TargetNode NodeFamily=\"{ecu["family"]}\" NodeType=\"{ecu["type"]}\" NodePosition=\"{ecu["position"]}\" HardwarePartNumber=\"{node["hardware"]}\" />" +
                                $"<Software ModuleType=\"MSW\" MemoryIdentifier=\"0x01\" Signature=\"{Convert.ToHexString(SHA256.HashData(file))}\" SaveSignature=\"1\">" +
                                $"<BinaryDataStream StreamId=\"{software["part_number"]}\" StartAddress=\"{software["address"]}\" CompressionMethod=\"0\" EncryptionMethod=\"0\" UncompressedSize=\"{file.Length}\" />" +
                                "</Software></SoftwarePackage>"
                        });
                        references.Add((string)software["part_number"]);
                        ordered.Add(((string)node["ecu"], (string)software["part_number"]));
                    }
                }

                orders[(string)body["Requester"]?["JobId"] ?? string.Empty] = type == "GenericUpdate" ? (product, "applied_kits", kitNumber, ordered)
                    : (product, "applied_campaigns", type == "Campaign" ? campaignNumber : null, ordered);
                return Answer(message, new JsonObject
                {
                    ["IsChangesCommitted"] = false,
                    ["Parameters"] = parameters,
                    ["SoftwarePackages"] = packages,
                    ["ContentReferences"] = references,
                    ["IsSwSame"] = packages.Count == 0 && parameters.Count == 0
                });
            });

            // A successful report puts the reported modules and then the ordered software on the product's ECUs and marks an ordered kit or campaign as applied.
            nams.MapPost("/ReportProgrammingChanges", async (HttpRequest request) =>
            {
                var message = await ReadMessage(request);
                var body = message["Body"];
                var product = data.FindProduct(body?["ProductId"]);
                if (product == null)
                {
                    return Error(400, "Product not found.", "The product of the report is not known.");
                }

                orders.TryRemove((string)body["Requester"]?["JobId"] ?? string.Empty, out var order);
                if ((bool?)body["Success"] == true)
                {
                    lock (product)
                    {
                        foreach (var reported in body["ReportedNodes"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                        {
                            var node = Nodes(product).FirstOrDefault(n => (string)n["ecu"] == data.EcuOf(reported["NodeId"]));
                            if (node != null)
                            {
                                node["hardware"] = ModulePart(reported, "MainHw") ?? (string)node["hardware"];
                                node["serial_number"] = ModuleSerial(reported) ?? (string)node["serial_number"];
                                node["software"] = ModulePart(reported, "Msw") ?? (string)node["software"];
                            }
                        }

                        foreach (var (ecu, software) in order.Product == product ? order.Software : new List<(string Ecu, string Software)>())
                        {
                            var node = Nodes(product).FirstOrDefault(n => (string)n["ecu"] == ecu);
                            if (node != null)
                            {
                                node["software"] = software;
                            }
                        }

                        if (order.Applied != null && order.Product == product)
                        {
                            (product[order.AppliedList] ??= new JsonArray()).AsArray().Add(order.Applied);
                        }
                    }
                }

                return Answer(message, new JsonObject());
            });

            // The campaigns open for the product: each operation names the ECU it programs (node id) and its number.
            nams.MapPost("/GetAvailableUpdates", async (HttpRequest request) =>
            {
                var message = await ReadMessage(request);
                var product = data.FindProduct(message["Body"]?["ProductId"]);
                if (product == null)
                {
                    return Error(400, "Product not found.", "The product of the request is not known.");
                }

                lock (product)
                {
                    return Answer(message, new JsonObject
                    {
                        ["Updates"] = new JsonArray(OpenCampaigns(data, product).Select(c => (JsonNode)new JsonObject
                        {
                            ["SccNumber"] = (string)c["campaign_number"],
                            ["Description"] = (string)c["description"],
                            ["Operations"] = new JsonArray(c["operations"].AsArray().Select(o => (JsonNode)new JsonObject
                            {
                                ["NodeId"] = NodeJson(data, (string)o["ecu"], null, null, null)["NodeId"].DeepClone(),
                                ["Number"] = (string)o["number"],
                                ["Description"] = (string)o["description"]
                            }).ToArray())
                        }).ToArray())
                    });
                }
            });

            // The reported values are kept on the product, by parameter code.
            nams.MapPost("/ReportParameterChanges", async (HttpRequest request) =>
            {
                var message = await ReadMessage(request);
                var responses = new JsonArray();
                foreach (var report in message["Body"]?["Reports"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    var product = data.FindProduct(report["ProductId"]);
                    var parameters = report["Parameters"]?.AsArray().OfType<JsonObject>().ToList() ?? new List<JsonObject>();
                    if (product != null)
                    {
                        lock (product)
                        {
                            var stored = (product["parameters"] ??= new JsonObject()).AsObject();
                            foreach (var parameter in parameters)
                            {
                                stored[(string)parameter["Code"]] = parameter["Value"]?.DeepClone();
                            }
                        }
                    }

                    responses.Add(new JsonObject
                    {
                        ["ResponseResult"] = product == null
                            ? Result(false, 400, "Error", "Product not found.")
                            : Result(true, 0, "Information", $"{parameters.Count} parameter(s) recorded."),
                        ["ProductId"] = report["ProductId"]?.DeepClone()
                    });
                }

                return Answer(message, new JsonObject { ["ReportParameterResponse"] = responses });
            });
        }

        private static IEnumerable<JsonObject> Nodes(JsonObject product)
        {
            return product["nodes"].AsArray().OfType<JsonObject>();
        }

        /// <summary>
        /// The campaigns not yet applied to the product whose every operation finds its ECU on it with hardware its
        /// software runs on, and at least one of them with other software than that.
        /// </summary>
        private static IEnumerable<JsonObject> OpenCampaigns(GatewayData data, JsonObject product)
        {
            return data.Campaigns.Where(c => product["applied_campaigns"]?.AsArray().Any(a => (string)a == (string)c["campaign_number"]) != true
                && c["operations"].AsArray().All(o => Nodes(product).Any(n => (string)n["ecu"] == (string)o["ecu"]
                    && data.FindSoftware((string)o["software"])["hardware"].AsArray().Any(h => (string)h == (string)n["hardware"])))
                && c["operations"].AsArray().Any(o => Nodes(product).Any(n => (string)n["ecu"] == (string)o["ecu"] && (string)n["software"] != (string)o["software"])));
        }

        private static async Task<JsonNode> ReadMessage(HttpRequest request)
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) ?? new JsonObject();
        }

        /// <summary>"General, Nodes" as the contract writes the flags, or a number; no flag means the whole product.</summary>
        private static Content ParseFilter(JsonNode filter)
        {
            var text = filter?.ToString() ?? "0";
            var flags = int.TryParse(text, out var number) ? (Content)number
                : text.Split(',').Select(f => Enum.TryParse<Content>(f.Trim(), out var flag) ? flag : 0).Aggregate((Content)0, (a, f) => a | f);
            return flags == 0 ? Content.General | Content.Nodes | Content.Variants : flags;
        }

        private static JsonObject ProductJson(GatewayData data, JsonObject product, Content filter)
        {
            var json = new JsonObject
            {
                ["ProductId"] = new JsonObject
                {
                    ["ChassisId"] = new JsonObject { ["Series"] = (string)product["chassis_series"], ["Number"] = (string)product["chassis_number"] },
                    ["Vin"] = (string)product["vin"]
                }
            };
            if (filter.HasFlag(Content.General))
            {
                json["RegistrationNumber"] = (string)product["registration_number"];
                json["ModelId"] = (string)product["model"];
                json["CompanyCode"] = (string)product["company_code"];
                json["AssemblyDate"] = (string)product["assembly_date"];
            }

            if (filter.HasFlag(Content.Nodes))
            {
                json["Nodes"] = new JsonArray(Nodes(product).Select(n => (JsonNode)NodeJson(data, (string)n["ecu"], (string)n["hardware"], (string)n["serial_number"], (string)n["software"])).ToArray());
            }

            if (filter.HasFlag(Content.Variants))
            {
                json["Variants"] = new JsonArray(product["variants"].AsArray().Select(v => (JsonNode)new JsonObject { ["FamilyId"] = (string)v["family_id"], ["VariantId"] = (string)v["variant_id"] }).ToArray());
            }

            return json;
        }

        private static JsonObject NodeJson(GatewayData data, string ecu, string hardware, string serialNumber, string software)
        {
            var name = data.Ecus[ecu];
            return new JsonObject
            {
                ["NodeTemplateId"] = ecu,
                ["NodeId"] = new JsonObject { ["NodeName"] = new JsonObject { ["Family"] = (int)name["family"], ["Type"] = (int)name["type"], ["Position"] = (int)name["position"] } },
                ["Modules"] = new JsonArray
                {
                    new JsonObject { ["PartNumber"] = hardware, ["Type"] = "MainHw", ["SerialNumber"] = serialNumber },
                    new JsonObject { ["PartNumber"] = software, ["Type"] = "Msw" }
                }
            };
        }

        /// <summary>A kit's parameter (code, ECU, value) as the contract writes it: the value in the unit that the online storage defines for the code on that ECU.</summary>
        private static JsonObject ParameterJson(GatewayData data, JsonObject parameter)
        {
            var ecu = (string)parameter["ecu"];
            var unit = (string)data.OnlineTexts["parameters"].AsArray().First(p => (string)p["code"] == (string)parameter["code"] && (string)p["ecu"] == ecu)["unit"];
            return new JsonObject
            {
                ["Code"] = (string)parameter["code"],
                ["Value"] = new JsonObject { ["Numeric"] = (double)parameter["value"], ["Unit"] = unit, ["UnitReference"] = unit },
                ["NodeIds"] = new JsonArray(NodeJson(data, ecu, null, null, null)["NodeId"].DeepClone())
            };
        }

        private static JsonObject Module(JsonNode node, string type)
        {
            return node["Modules"]?.AsArray().OfType<JsonObject>().FirstOrDefault(m => string.Equals((string)m["Type"], type, StringComparison.OrdinalIgnoreCase));
        }

        private static string ModulePart(JsonNode node, string type)
        {
            var part = (string)Module(node, type)?["PartNumber"];
            return string.IsNullOrEmpty(part) ? null : part;
        }

        private static string ModuleSerial(JsonNode node)
        {
            var serial = (string)Module(node, "MainHw")?["SerialNumber"];
            return string.IsNullOrEmpty(serial) ? null : serial;
        }

        private static JsonObject Result(bool committed, int code, string severity, string message)
        {
            return new JsonObject
            {
                ["AdditionalInfos"] = new JsonArray(),
                ["ChangesCommitted"] = committed,
                ["Message"] = message,
                ["ReturnCode"] = code,
                ["Severity"] = severity
            };
        }

        /// <summary>The answer envelope: the request's header with a new message id, and the body with an Information result.</summary>
        private static IResult Answer(JsonNode message, JsonObject body)
        {
            var header = message["Header"]?.DeepClone().AsObject() ?? new JsonObject();
            header["MessageId"] = Guid.NewGuid().ToString();
            body["Result"] = Result(body["IsChangesCommitted"] != null && (bool)body["IsChangesCommitted"], 0, "Information", string.Empty);
            return JsonText.Result(new JsonObject { ["Header"] = header, ["Body"] = body });
        }

        /// <summary>NAMS errors carry the service's own code; the client turns 400, 443, 447, 460 and 850 into their exceptions.</summary>
        private static IResult Error(int code, string message, string description)
        {
            return JsonText.Result(new JsonObject { ["code"] = code, ["message"] = message, ["description"] = description, ["category"] = "EmbeddedSoftware" }, StatusCodes.Status400BadRequest);
        }
    }
}
