// Part of the stand-in servers: writes reference data (JSON nodes) as HTTP answers.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class JsonText
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Result(JsonNode node, int status = StatusCodes.Status200OK)
        {
            return Results.Text(node.ToJsonString(Options), "application/json", statusCode: status);
        }
    }
}
