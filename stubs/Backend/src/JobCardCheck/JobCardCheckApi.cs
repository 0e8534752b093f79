// Stands in for the job-card check hosts the app asks before it creates a job card: the approvals OData service (ES_HEADER) and the ticket service (Api/Ticket), answered from Data/approvals.json and Data/tickets.json.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.JobCardCheck
{
    public static class JobCardCheckApi
    {
        private static readonly Regex HeaderKey = new Regex(@"^ES_HEADER\(JobCrd='(?<no>(?:[^']|'')*)'\)$");

        public static void Map(IEndpointRouteBuilder site, ReferenceData data)
        {
            // Always answers JSON and ignores $format and the Accept header, unlike an SAP Gateway
            // OData V2 service, which answers Atom XML unless JSON is asked for.
            site.MapGet("/sap/opu/odata/sap/ZODATA_FIR_SRV/{entity}", (HttpRequest request, string entity) =>
            {
                var match = HeaderKey.Match(entity);
                var jobCardNumber = match.Success ? match.Groups["no"].Value.Replace("''", "'") : null;
                if (jobCardNumber == null || !(data.Approvals[jobCardNumber] is JsonObject header))
                {
                    return JsonText.Result(new JsonObject
                    {
                        ["error"] = new JsonObject
                        {
                            ["code"] = "/IWBEP/CM_MGW_RT/020",
                            ["message"] = new JsonObject { ["lang"] = "en", ["value"] = "Resource not found for segment '" + entity + "'." }
                        }
                    }, 404);
                }

                var d = new JsonObject
                {
                    ["__metadata"] = new JsonObject
                    {
                        ["uri"] = $"{request.Scheme}://{request.Host}/sap/opu/odata/sap/ZODATA_FIR_SRV/ES_HEADER('{jobCardNumber}')",
                        ["type"] = "ZODATA_FIR_SRV.ES_HEADER"
                    },
                    ["JobCrd"] = jobCardNumber
                };
                foreach (var field in header)
                {
                    d[field.Key] = field.Value?.DeepClone();
                }

                return JsonText.Result(new JsonObject { ["d"] = d }, 200);
            });

            site.MapGet("/Api/Ticket/{ticketNumber}", (string ticketNumber) =>
                JsonText.Result(data.Tickets[ticketNumber]?.DeepClone() ?? new JsonArray(), 200));
        }
    }
}
