// Stands in for the maker's APCI online storage (map/apcionline/api/apci/queryasync): security levels and keys of the ECUs' software, flash login signatures, DTC captions and languages.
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

                default:
                    throw new InvalidOperationException($"Request type {(int)type} is not held by this online storage.");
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
