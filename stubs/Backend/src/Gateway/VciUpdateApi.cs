// Stands in for the maker's dongle firmware service behind the gateway (map/getupdateinfo, map/downloadpackage) that Torronix.Apis.VciService's VciUpdateService calls: the packages of Data/software.json (vci_packages).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class VciUpdateApi
    {
        public static void Map(IEndpointRouteBuilder gateway, GatewayData data)
        {
            // Whether a package newer than the dongle's (packageVersion) exists for its device variant, its version and size.
            gateway.MapPost("/getupdateinfo", async (HttpRequest request) =>
            {
                var asked = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var package = Newest(data, asked);
                if (package == null)
                {
                    return NoPackage(asked);
                }

                var version = (string)package["version"];
                return JsonText.Result(new JsonObject
                {
                    ["NewerPackageExists"] = !Version.TryParse((string)asked["packageVersion"], out var current) || Version.Parse(version) > current,
                    ["ServerPackageVersion"] = version,
                    ["ServerPackageSize"] = new FileInfo(Path.Combine(data.SoftwareFolder, (string)package["file"])).Length
                });
            });

            // The newest package of the device variant, its size in the header package-size.
            gateway.MapPost("/downloadpackage", async (HttpRequest request, HttpResponse response) =>
            {
                var asked = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var package = Newest(data, asked);
                if (package == null)
                {
                    return NoPackage(asked);
                }

                var bytes = File.ReadAllBytes(Path.Combine(data.SoftwareFolder, (string)package["file"]));
                response.Headers["package-size"] = bytes.Length.ToString();
                return Results.Bytes(bytes, "application/zip");
            });
        }

        private static JsonObject Newest(GatewayData data, JsonNode asked)
        {
            return data.VciPackages.Where(p => (int)p["device_variant"] == ((int?)asked?["deviceVariant"] ?? -1))
                .OrderByDescending(p => Version.Parse((string)p["version"])).FirstOrDefault();
        }

        private static IResult NoPackage(JsonNode asked)
        {
            return JsonText.Result(new JsonObject { ["message"] = $"There is no package for device variant {asked?["deviceVariant"]}." }, StatusCodes.Status500InternalServerError);
        }
    }
}
