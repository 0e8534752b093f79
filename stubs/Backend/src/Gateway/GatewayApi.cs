// Stands in for the maker's gateway (PingAccess, map/…) that the libraries call; for now its JWT check (map/ping/).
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
                var authorization = request.Headers.Authorization.ToString();
                const string scheme = "Bearer ";
                var claims = authorization.StartsWith(scheme) ? tokens.Read(authorization.Substring(scheme.Length).Trim(), Tokens.SignInIssuer) : null;
                return claims == null
                    ? Results.Json(new { message = "Access token is missing, invalid or expired." }, statusCode: StatusCodes.Status401Unauthorized)
                    : Results.Json(new { message = "pong", user_id = (string)claims["UserId"] });
            });
        }
    }
}
