// Stands in for the app's backend's reference data calls (models, DTC and PID data sets, vehicle parameters, health tests, GD author data), answered from Data/.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class DatasetsApi
    {
        public static void Map(IEndpointRouteBuilder api, ReferenceData data)
        {
            api.MapGet("/models/get-models/", () => Paged(data.Models));
            api.MapGet("/oem/get-dtc/", () => JsonText.Result(data.DtcDatasets));
            api.MapGet("/datasets/get-pid-datasets/", () => Paged(data.PidDatasets));
            api.MapGet("/datasets/get-vehicle-parameter-list/", () => Paged(data.VehicleParameters));
            api.MapGet("/datasets/get-vehicle-health-test/", () => Paged(data.VehicleHealthTests));
            api.MapGet("/oem/get-gdauthor/", () => JsonText.Result(data.GdAuthor));
        }

        /// <summary>A file holding {"results": […]} answered in the backend's paged form.</summary>
        private static IResult Paged(JsonObject file)
        {
            var results = file["results"].AsArray();
            return JsonText.Result(new JsonObject
            {
                ["count"] = results.Count,
                ["next"] = null,
                ["previous"] = null,
                ["results"] = results.DeepClone()
            });
        }
    }
}
