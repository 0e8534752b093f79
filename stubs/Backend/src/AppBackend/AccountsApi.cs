// Stands in for the app's backend's sign-in (accounts/login/torronix/): a plain sign-in of the users in Data/users.json.
using System;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    /// <summary>Body of POST accounts/login/torronix/ (the app's TorronixUserModel).</summary>
    public class TorronixLogin
    {
        public string TorronixId { get; set; }
    }

    public static class AccountsApi
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(12);

        public static void Map(IEndpointRouteBuilder api, ReferenceData data, Tokens tokens)
        {
            api.MapPost("/accounts/login/torronix/", (TorronixLogin body) =>
            {
                var user = data.FindUser("torronix_id", body.TorronixId?.Trim());
                if (user == null)
                {
                    return Results.Json(new { non_field_errors = new[] { "Invalid torronix id" } }, statusCode: 400);
                }

                var id = (int)user["id"];
                tokens.LastSignedInUserId = id;
                var token = tokens.Issue(new JsonObject { ["user_id"] = id, ["username"] = (string)user["user_name"] }, Tokens.BackendIssuer, TokenLifetime);
                var expires = DateTimeOffset.FromUnixTimeSeconds((long)tokens.Read(token, Tokens.BackendIssuer)["exp"]).UtcDateTime;
                return Results.Json(new
                {
                    id,
                    token,
                    expires,
                    user = (string)user["user_name"],
                    first_name = (string)user["first_name"],
                    last_name = (string)user["last_name"],
                    role = (string)user["role"],
                    workshop_id = (int)user["workshop_id"],
                    user_m_id = (string)user["user_m_id"],
                    mobile = (string)user["mobile"],
                    vehicle_models = user["vehicle_models"]?.DeepClone(),
                    // Licences are never granted here: no file entry or setting turns one on.
                    licences = new { dms_job_card = false }
                });
            });
        }
    }
}
