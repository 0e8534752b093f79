/*
 * Fakes the gateway's online storage with canned answers chosen by request type. PostAsync reads
 * the request Content as JSON whose "Data" field is Base64 of inner JSON holding "RequestType". It
 * builds the matching result and echoes "MetaData" back. The result is wrapped twice: it is
 * Base64-encoded into an inner object with a null ErrorMessage, and that object is Base64-encoded
 * into "Data". Every GET and every unknown request type throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.ServicesGateway;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// The maker's gateway with the online storage of one parameter, P1I80: data identifier F40C
    /// (two bytes) of the software 23456789, and one test, R1TST: routine 0x0301 of that software.
    /// </summary>
    public class OnlineStorage : IPingAccessGateway
    {
        /// <summary>
        /// The exception message is the relative path, so a failing test shows which unexpected GET
        /// was made.
        /// </summary>
        public Task<PingAccessResponse> GetAsync(PingAccessRequest request, CancellationToken token = default) => throw new InvalidOperationException(request.RelativePath);
        /// <summary>
        /// Extra headers are ignored; the answer depends only on the request.
        /// </summary>
        public Task<PingAccessResponse> PostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders, CancellationToken token = default) => PostAsync(request, token);

        public Task<PingAccessResponse> PostAsync(PingAccessRequest request, CancellationToken token = default)
        {
            var transfer = JsonNode.Parse(request.Content);
            var type = (int)JsonNode.Parse(Convert.FromBase64String((string)transfer["Data"]))["RequestType"];
            // Builds the assembly-qualified "$type" names, e.g. Apci("Architecture.TestBinding")
            // gives "Torronix.ApciPlus.Architecture.TestBinding, Torronix.ApciPlus".
            string Apci(string name) => "Torronix.ApciPlus." + name + ", Torronix.ApciPlus";
            JsonNode result;
            switch (type)
            {
                // Type 1 answers with the single parameter code.
                case 1:
                    result = new JsonArray("P1I80");
                    break;
                // Type 0 binds P1I80 to data identifier 0xF40C, two bytes big-endian, in software
                // 23456789.
                case 0:
                    result = new JsonArray(new JsonObject
                    {
                        ["$type"] = Apci("Architecture.ValueRecord.DidParameterBinding"), ["parameterCode"] = "P1I80", ["msw"] = "23456789",
                        ["dataIdentifier"] = 0xF40C, ["didDataSize"] = 2, ["isBigEndian"] = true, ["writeAccessTypes"] = "Did"
                    });
                    break;
                // Types 4 and 5 get the same metadata: an unsigned 16-bit value in rpm, internal
                // range 0 to 65535, with identical conversion both ways.
                case 4:
                case 5:
                    // A JsonNode can have only one parent, so the second use of identity is a deep
                    // clone.
                    var identity = new JsonObject { ["$type"] = Apci("Architecture.ValueRecord.IdenticalCompuMethodFormula"), ["globalId"] = "Identical" };
                    result = new JsonArray(new JsonObject
                    {
                        ["$type"] = Apci("Architecture.Entities.ParameterMetadata"),
                        ["Definition"] = new JsonObject
                        {
                            ["$type"] = Apci("Architecture.ValueRecord.ParameterDefinition"), ["parameterCode"] = "P1I80", ["accessMode"] = "ReadWrite",
                            ["valueRecord"] = new JsonObject
                            {
                                ["$type"] = Apci("Tea2Plus.ValueRecord.Tea2PlusScalarRecord"), ["PrimitiveDataType"] = "Unsigned16Bit",
                                ["Unit"] = new JsonObject { ["$type"] = Apci("Architecture.ValueRecord.Unit"), ["id"] = "rpm" },
                                ["minValueInternal"] = new JsonObject { ["t"] = "System.Int64", ["value"] = 0 },
                                ["maxValueInternal"] = new JsonObject { ["t"] = "System.Int64", ["value"] = 65535 },
                                ["CompuMethod"] = new JsonObject
                                {
                                    ["$type"] = Apci("Architecture.ValueRecord.CompuMethod"), ["internalToPhysical"] = identity, ["physicalToInternal"] = identity.DeepClone()
                                }
                            }
                        }
                    });
                    break;
                // Type 9 gets an empty object and type 6 gets null, which Base64 below sends as
                // the text "null".
                case 9:
                    result = new JsonObject();
                    break;
                case 6:
                    result = null;
                    break;
                case 16:
                    // Types 16 and 18 are objects keyed by test code: the definition of R1TST and
                    // its binding to routine 0x0301.
                    result = new JsonObject { ["R1TST"] = new JsonObject { ["$type"] = Apci("Architecture.TestDefinition"), ["TestCode"] = "R1TST", ["ExecutionType"] = "Asynchronous", ["IsAutomaticStop"] = true } };
                    break;
                case 18:
                    result = new JsonObject { ["R1TST"] = new JsonObject { ["$type"] = Apci("Architecture.TestBinding"), ["TestCode"] = "R1TST", ["Msw"] = "23456789", ["Rid"] = 0x0301, ["IsBigEndian"] = true, ["AccessLevel"] = 0, ["EstimatedTime"] = 1000 } };
                    break;
                default:
                    // Naming the type shows which request a test triggered without a canned
                    // answer.
                    throw new InvalidOperationException("No online storage request " + type);
            }

            // Serialises a node to JSON, turns null into the literal "null", and Base64-encodes
            // the UTF-8 bytes.
            string Base64(JsonNode node) => Convert.ToBase64String(Encoding.UTF8.GetBytes(node?.ToJsonString() ?? "null"));
            // MetaData is cloned because that node already belongs to the parsed request.
            var answer = new JsonObject { ["MetaData"] = transfer["MetaData"].DeepClone(), ["Data"] = Base64(new JsonObject { ["ErrorMessage"] = null, ["Data"] = Base64(result) }) };
            return Task.FromResult(new PingAccessResponse(answer.ToJsonString()));
        }
    }
}
