// Stands in for the maker's APCI online storage (map/apcionline/api/apci/queryasync): parameter codes, definitions (with unit and limits), bindings and relations (none), test definitions and bindings, security levels and keys of the ECUs' software, flash login signatures, DTC captions and languages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class ApciOnlineApi
    {
        private const int ProtocolVersion = 1;

        /// <summary>The numbers of the request types served, as the client's RequestType enum counts them.</summary>
        private enum RequestType
        {
            GetParameterBindings = 0,
            GetParameterCodes = 1,
            GetParameterMetadata = 4,
            GetVehicleParameterMetadata = 5,
            GetRelations = 6,
            GetDefinitionsForNode = 16,
            GetDefinitions = 17,
            GetBindings = 18,
            GetSecurityLevels = 9,
            CalculateKey = 10,
            GetDtcFailureTypeCaptions = 57,
            GetDtcStatusCaptions = 58,
            GetSupportedLanguages = 61,
            SignFlashLogin = 65
        }

        /// <summary>
        /// The body is {MetaData, Data: base64}; Data is the UTF-8 JSON {ProtocolVersion, RequestType,
        /// Data: base64 of the request's JSON}. The answer has the same envelope; its Data is the JSON
        /// {ErrorMessage, Data: base64 of the result's JSON}.
        /// </summary>
        public static void Map(IEndpointRouteBuilder gateway, GatewayData data)
        {
            gateway.MapPost("/apcionline/api/apci/queryasync", async (HttpRequest request) =>
            {
                var transfer = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                if (string.IsNullOrWhiteSpace((string)transfer?["MetaData"]?["CorrelationId"]) || transfer["Data"] == null)
                {
                    return JsonText.Result(new JsonObject { ["ClassName"] = "ApciOnline.Server.ContractException", ["Message"] = "MetaData.CorrelationId and Data are required." }, StatusCodes.Status400BadRequest);
                }

                var wrapper = Decode(transfer["Data"]);
                JsonNode result = null;
                string error = null;
                try
                {
                    if ((int)wrapper["ProtocolVersion"] != ProtocolVersion)
                    {
                        throw new InvalidOperationException($"Protocol version {wrapper["ProtocolVersion"]} is not supported; this storage speaks version {ProtocolVersion}.");
                    }

                    result = Answer(data, (RequestType)(int)wrapper["RequestType"], Values(wrapper["Data"] == null ? null : Decode(wrapper["Data"])));
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException)
                {
                    error = e.Message;
                }

                var response = new JsonObject { ["ErrorMessage"] = error, ["Data"] = error == null ? Encode(result) : null };
                return JsonText.Result(new JsonObject { ["MetaData"] = transfer["MetaData"].DeepClone(), ["Data"] = Encode(response) });
            });
        }

        private static JsonNode Answer(GatewayData data, RequestType type, List<JsonNode> values)
        {
            switch (type)
            {
                // [msw, …] → {msw: [access level, …]} for each MSW whose ECU is known.
                case RequestType.GetSecurityLevels:
                    var levels = new JsonObject();
                    foreach (var msw in values.Select(v => (string)v).Where(m => m != null).Distinct())
                    {
                        var ecu = data.EcuOfPart(msw);
                        if (ecu != null)
                        {
                            levels[msw] = data.Ecus[ecu]["access_levels"].DeepClone();
                        }
                    }

                    return levels;

                // [msw, level, seed] → key.
                case RequestType.CalculateKey:
                    var keyEcu = Ecu(data, (string)values[0]);
                    if (!keyEcu["access_levels"].AsArray().Any(l => (int)l == (int)values[1]))
                    {
                        throw new InvalidOperationException($"Access level {values[1]} is not defined for software {values[0]}.");
                    }

                    return Convert.ToBase64String(GatewayData.SecurityKey((string)keyEcu["security_constant"], Convert.FromBase64String((string)values[2])));

                // [hardware part number, seed] → signature; the flash login key of the ECU with that hardware.
                case RequestType.SignFlashLogin:
                    return Convert.ToBase64String(GatewayData.SecurityKey((string)Ecu(data, (string)values[0])["security_constant"], Convert.FromBase64String((string)values[1])));

                case RequestType.GetSupportedLanguages:
                    return data.OnlineTexts["languages"].DeepClone();

                case RequestType.GetDtcStatusCaptions:
                    return data.OnlineTexts["dtc_status_captions"].DeepClone();

                // [[dtc, …], language] → {failure type byte: caption} for the DTCs' failure type bytes.
                case RequestType.GetDtcFailureTypeCaptions:
                    var captions = data.OnlineTexts["failure_type_captions"].AsObject();
                    var answer = new JsonObject();
                    foreach (var dtc in Values(values[0]).OfType<JsonObject>())
                    {
                        var failureType = ((int?)dtc["LowByte"] ?? (int?)dtc["FailureTypeByte"] ?? -1).ToString();
                        if (captions.ContainsKey(failureType))
                        {
                            answer[failureType] = (string)captions[failureType];
                        }
                    }

                    return answer;

                // [filter, …, [msw, …], …] → the definitions of the filter's parameter codes held by those MSWs' ECUs.
                case RequestType.GetParameterMetadata:
                case RequestType.GetVehicleParameterMetadata:
                    return new JsonArray(Parameters(data, values).Select(p => (JsonNode)Metadata(p)).ToArray());

                // filter → the codes it names that this storage holds.
                case RequestType.GetParameterCodes:
                    return new JsonArray(Strings(values[0], "ParameterCodes").Where(c => data.OnlineTexts["parameters"].AsArray().Any(p => (string)p["code"] == c)).Distinct().Select(c => (JsonNode)c).ToArray());

                // [filter, [msw, …]] → the parameters related to them: none.
                case RequestType.GetRelations:
                    return null;

                // [filter, [msw, …], preferred access] → where each parameter lies in each MSW: its data identifier.
                case RequestType.GetParameterBindings:
                    return new JsonArray(Parameters(data, values).Select(p => (JsonNode)Binding(p)).ToArray());

                // [filter, msw] or filter → {test code: definition}.
                case RequestType.GetDefinitions:
                case RequestType.GetDefinitionsForNode:
                    return Tests(data, values, t => new JsonObject
                    {
                        ["$type"] = ApciType("Architecture.TestDefinition"),
                        ["TestCode"] = (string)t["code"],
                        ["ExecutionType"] = (string)t["execution"],
                        ["IsAutomaticStop"] = true,
                        ["EcuSpecificExecutionStatusValues"] = Statuses(t["statuses"]),
                        ["InputDataDefinition"] = BitField(t["input"]),
                        ["OutputDataDefinition"] = t["output"]?.AsObject().Any(member => member.Value is JsonObject) == true ? Struct(t["output"]) : BitField(t["output"])
                    });

                // [filter, msw] → {test code: its routine identifier in that MSW}.
                case RequestType.GetBindings:
                    return Tests(data, values, t => new JsonObject
                    {
                        ["$type"] = ApciType("Architecture.TestBinding"),
                        ["TestCode"] = (string)t["code"],
                        ["Msw"] = (string)t["msw"],
                        ["Rid"] = Convert.ToUInt16((string)t["rid"], 16),
                        ["IsBigEndian"] = true,
                        ["AccessLevel"] = (int)t["access_level"],
                        ["EstimatedTime"] = (int)t["seconds"] * 1000
                    });

                default:
                    throw new InvalidOperationException($"Request type {(int)type} is not held by this online storage.");
            }
        }

        /// <summary>The type name the client's deserializer builds a result object from.</summary>
        private static string ApciType(string name)
        {
            return "Torronix.ApciPlus." + name + ", Torronix.ApciPlus";
        }

        /// <summary>
        /// The parameters of apci-online.json whose code the request's filter names and whose ECU runs one
        /// of the MSWs the request names (in a list or in the filter's MSW and node family pairs), each
        /// with the MSW it was asked for.
        /// </summary>
        private static IEnumerable<JsonObject> Parameters(GatewayData data, List<JsonNode> values)
        {
            var codes = Strings(values[0], "ParameterCodes").ToList();
            var msws = values.Skip(1).Select(Untyped).OfType<JsonArray>().SelectMany(a => a.Select(m => (string)Untyped(m)))
                             .Concat(Strings(values[0], "MswsAndFamilies", "First")).Where(m => m != null).Distinct().ToList();
            foreach (var parameter in data.OnlineTexts["parameters"].AsArray().OfType<JsonObject>())
            {
                foreach (var msw in msws.Where(m => codes.Contains((string)parameter["code"]) && data.EcuOfPart(m) == (string)parameter["ecu"]))
                {
                    var found = (JsonObject)parameter.DeepClone();
                    found["msw"] = msw;
                    yield return found;
                }
            }
        }

        private static JsonObject Metadata(JsonObject parameter)
        {
            return new JsonObject
            {
                ["$type"] = ApciType("Architecture.Entities.ParameterMetadata"),
                ["Definition"] = new JsonObject
                {
                    ["$type"] = ApciType("Architecture.ValueRecord.ParameterDefinition"),
                    ["parameterCode"] = (string)parameter["code"],
                    ["accessMode"] = (string)parameter["access"],
                    ["valueRecord"] = parameter["record"] != null ? Struct(parameter["record"]) : (string)parameter["type"] == "Boolean" ? new JsonObject { ["$type"] = ApciType("Tea2Plus.ValueRecord.Tea2PlusBoolRecord") } : Scalar((string)parameter["type"], (string)parameter["unit"], (int)parameter["size"])
                }
            };
        }

        /// <summary>A number of the given type and size in bytes (0 to its largest value), in the unit, as the client's scalar record.</summary>
        private static JsonObject Scalar(string type, string unit, int size)
        {
            var identity = new JsonObject { ["$type"] = ApciType("Architecture.ValueRecord.IdenticalCompuMethodFormula"), ["globalId"] = "Identical" };
            return new JsonObject
            {
                ["$type"] = ApciType("Tea2Plus.ValueRecord.Tea2PlusScalarRecord"),
                ["PrimitiveDataType"] = type,
                ["Unit"] = new JsonObject { ["$type"] = ApciType("Architecture.ValueRecord.Unit"), ["id"] = unit },
                ["minValueInternal"] = new JsonObject { ["t"] = "System.Int64", ["value"] = 0 },
                ["maxValueInternal"] = new JsonObject { ["t"] = "System.Int64", ["value"] = (1L << (8 * size)) - 1 },
                ["CompuMethod"] = new JsonObject
                {
                    ["$type"] = ApciType("Architecture.ValueRecord.CompuMethod"),
                    ["internalToPhysical"] = identity.DeepClone(),
                    ["physicalToInternal"] = identity.DeepClone()
                }
            };
        }

        /// <summary>
        /// A record given as its members in their order ({name: {type, unit}} for a number of an unsigned type,
        /// {name: {members}} for a record of its own), as the client's struct record; none without them.
        /// </summary>
        private static JsonObject Struct(JsonNode members)
        {
            if (members == null)
            {
                return null;
            }

            var records = new JsonArray();
            foreach (var member in members.AsObject())
            {
                var type = (string)member.Value["type"];
                records.Add(new JsonObject
                {
                    ["value"] = type == null ? Struct(member.Value) : Scalar(type, (string)member.Value["unit"], int.Parse(type.Substring(8, type.Length - 11)) / 8),
                    ["identifier"] = member.Key,
                    ["caption"] = new JsonObject { ["captionRef"] = 0, ["defaultValue"] = member.Key, ["translatedValue"] = null }
                });
            }

            return new JsonObject { ["$type"] = ApciType("Tea2Plus.ValueRecord.Tea2PlusStructRecord"), ["members"] = records };
        }

        private static JsonObject Binding(JsonObject parameter)
        {
            return new JsonObject
            {
                ["$type"] = ApciType("Architecture.ValueRecord.DidParameterBinding"),
                ["parameterCode"] = (string)parameter["code"],
                ["msw"] = (string)parameter["msw"],
                ["dataIdentifier"] = Convert.ToUInt16((string)parameter["did"], 16),
                ["didDataSize"] = (int)parameter["size"],
                ["isBigEndian"] = true,
                ["writeAccessTypes"] = (string)parameter["access"] == "ReadOnly" ? "NoAccess" : "Did"
            };
        }

        /// <summary>The statuses a test's ECU answers besides 0 and 1 ({status: caption}), each as the client's text.</summary>
        private static JsonObject Statuses(JsonNode statuses)
        {
            var values = new JsonObject();
            foreach (var status in statuses?.AsObject() ?? new JsonObject())
            {
                values[status.Key] = new JsonObject { ["$type"] = ApciType("Tea2Plus.ValueRecord.TextPropertyValue"), ["captionRef"] = 0, ["defaultValue"] = (string)status.Value, ["translatedValue"] = null };
            }

            return values;
        }

        /// <summary>A test's input or output given as its bit field members ({name: number of bits}, from bit 0 on), as the client's bit field record; none without them.</summary>
        private static JsonObject BitField(JsonNode members)
        {
            if (members == null)
            {
                return null;
            }

            var records = new JsonArray();
            int bit = 0;
            foreach (var member in members.AsObject())
            {
                records.Add(new JsonObject
                {
                    ["record"] = new JsonObject { ["PrimitiveDataType"] = "Unsigned64Bit", ["StartBit"] = bit, ["BitSize"] = (int)member.Value },
                    ["identifier"] = member.Key,
                    ["caption"] = null
                });
                bit += (int)member.Value;
            }

            return new JsonObject { ["$type"] = ApciType("Tea2Plus.ValueRecord.Tea2PlusBitFieldRecord"), ["Size"] = (bit + 7) / 8, ["members"] = records };
        }

        /// <summary>The tests of apci-online.json that the filter names (all without a code filter), of the MSW's ECU when one is named.</summary>
        private static JsonObject Tests(GatewayData data, List<JsonNode> values, Func<JsonObject, JsonObject> result)
        {
            var filter = values.Count > 0 && values[0] is JsonObject ? values[0] : Untyped(values.FirstOrDefault());
            var codes = Strings(filter, "OvtCodes").ToList();
            var msw = values.Count > 1 ? (string)Untyped(values[1]) : null;
            var answer = new JsonObject();
            foreach (var test in data.OnlineTexts["routines"].AsArray().OfType<JsonObject>())
            {
                if ((codes.Count == 0 || codes.Contains((string)test["code"])) && (msw == null || data.EcuOfPart(msw) == (string)test["ecu"]))
                {
                    var found = (JsonObject)test.DeepClone();
                    found["msw"] = msw;
                    answer[(string)test["code"]] = result(found);
                }
            }

            return answer;
        }

        /// <summary>The strings held under the given property (then sub-property) anywhere in a request's JSON.</summary>
        private static IEnumerable<string> Strings(JsonNode node, string name, string inner = null)
        {
            switch (node)
            {
                case JsonObject item:
                    foreach (var property in item)
                    {
                        if (property.Key == name)
                        {
                            var held = Untyped(property.Value);
                            foreach (var value in held is JsonArray list ? list.Select(Untyped) : new[] { held })
                            {
                                var text = inner == null ? value : value?[inner];
                                if (text is JsonValue) yield return (string)text;
                            }
                        }
                        else
                        {
                            foreach (var text in Strings(property.Value, name, inner)) yield return text;
                        }
                    }

                    break;
                case JsonArray array:
                    foreach (var text in array.SelectMany(element => Strings(element, name, inner))) yield return text;
                    break;
            }
        }

        private static JsonObject Ecu(GatewayData data, string partNumber)
        {
            var ecu = string.IsNullOrEmpty(partNumber) ? null : data.EcuOfPart(partNumber);
            return ecu == null ? throw new InvalidOperationException($"Part number {partNumber} is not known.") : data.Ecus[ecu].AsObject();
        }

        /// <summary>The items of a request: an array, or one written with its type as {$type, $values}, or a single value.</summary>
        private static List<JsonNode> Values(JsonNode request)
        {
            var items = Untyped(request);
            return items is JsonArray array ? array.Select(Untyped).ToList() : new List<JsonNode> { items };
        }

        /// <summary>A value written with its type name ({$type, $values} or {$type, $value}) as the bare value.</summary>
        private static JsonNode Untyped(JsonNode value)
        {
            return value is JsonObject typed && typed.ContainsKey("$type") ? typed["$values"] ?? typed["$value"] ?? typed : value;
        }

        private static JsonNode Decode(JsonNode base64)
        {
            return JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)base64)));
        }

        private static string Encode(JsonNode node)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString()));
        }
    }
}
