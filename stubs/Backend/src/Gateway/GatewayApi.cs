// Stands in for the maker's gateway (PingAccess, map/…) that the libraries call: its JWT check (map/ping/) and the services behind it, each signed in with the sign-in service's Bearer token; and the Fido file server.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class GatewayApi
    {
        public static void Map(IEndpointRouteBuilder site, Tokens tokens)
        {
            site.MapGet("/map/ping/", (HttpRequest request) =>
            {
                var claims = SignedIn(request, tokens);
                return claims == null
                    ? Unauthorized()
                    : Results.Json(new { message = "pong", user_id = (string)claims["UserId"] });
            });

            var data = GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
            var signedIn = site.MapGroup("").AddEndpointFilter(async (context, next) =>
                SignedIn(context.HttpContext.Request, tokens) == null ? Unauthorized() : await next(context));
            var gateway = signedIn.MapGroup("/map");
            NamsApi.Map(gateway, data);
            ProductHistoryApi.Map(gateway, signedIn, data);
            ApciOnlineApi.Map(gateway, data);
            DongleAuthApi.Map(gateway);
            OnlineLogsApi.Map(gateway);
            VciUpdateApi.Map(gateway, data);
            FidoApi.Map(site, data);
        }

        private static System.Text.Json.Nodes.JsonObject SignedIn(HttpRequest request, Tokens tokens)
        {
            var authorization = request.Headers.Authorization.ToString();
            const string scheme = "Bearer ";
            return authorization.StartsWith(scheme) ? tokens.Read(authorization.Substring(scheme.Length).Trim(), Tokens.SignInIssuer) : null;
        }

        private static IResult Unauthorized()
        {
            return Results.Json(new { message = "Access token is missing, invalid or expired." }, statusCode: StatusCodes.Status401Unauthorized);
        }
    }
}
