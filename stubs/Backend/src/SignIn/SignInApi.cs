// Stands in for the maker's sign-in service (PingFederate OAuth2: authorization, token, logout): a plain sign-in of the users in Data/users.json.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.SignIn
{
    public static class SignInApi
    {
        private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(2);
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);

        private class Grant
        {
            public string ClientId { get; set; }
            public string RedirectUri { get; set; }
            public JsonObject User { get; set; }
            public DateTime Expires { get; set; }
        }

        public static void Map(IEndpointRouteBuilder site, ReferenceData data, Tokens tokens)
        {
            var codes = new ConcurrentDictionary<string, Grant>();
            var refreshTokens = new ConcurrentDictionary<string, Grant>();

            // The browser is sent back to redirect_uri at once: the user is the one named by login_hint,
            // or the one whom the app's backend signed in last (the person logging in on the app).
            site.MapGet("/as/authorization.oauth2", (HttpRequest request) =>
            {
                var query = request.Query;
                string redirectUri = query["redirect_uri"], clientId = query["client_id"], responseType = query["response_type"], state = query["state"];
                if (string.IsNullOrEmpty(redirectUri))
                {
                    return Results.BadRequest("redirect_uri is required.");
                }

                var hint = (string)query["login_hint"];
                // No password or consent page is shown, unlike PingFederate, whose authorization
                // endpoint has the user sign in before it redirects.
                var user = !string.IsNullOrEmpty(hint) ? data.FindUser("user_name", hint) : tokens.LastSignedInUserId is int id ? data.FindUser(id) : null;
                string answer;
                if (string.IsNullOrEmpty(clientId))
                {
                    answer = "error=invalid_request&error_description=" + Uri.EscapeDataString("client_id is required.");
                }
                else if (responseType != "code" && responseType != "token")
                {
                    answer = "error=unsupported_response_type";
                }
                else if (user == null)
                {
                    answer = "error=access_denied&error_description=" + Uri.EscapeDataString("Unknown user.");
                }
                else if (responseType == "code")
                {
                    var code = NewSecret();
                    codes[code] = new Grant { ClientId = clientId, RedirectUri = redirectUri, User = user, Expires = DateTime.UtcNow + CodeLifetime };
                    answer = "code=" + code;
                }
                else
                {
                    answer = "access_token=" + AccessToken(tokens, user, clientId) + "&token_type=Bearer&expires_in=" + (int)AccessTokenLifetime.TotalSeconds;
                }

                if (!string.IsNullOrEmpty(state))
                {
                    answer += "&state=" + Uri.EscapeDataString(state);
                }

                var separator = responseType == "token" && !answer.StartsWith("error=") ? "#" : redirectUri.Contains('?') ? "&" : "?";
                return Results.Redirect(redirectUri + separator + answer);
            });

            site.MapPost("/as/token.oauth2", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                {
                    return TokenError("invalid_request", "The body must be a form.");
                }

                var form = await request.ReadFormAsync();
                string grantType = form["grant_type"], clientId = form["client_id"];
                Grant grant;
                switch (grantType)
                {
                    case "authorization_code":
                        if (!codes.TryRemove(form["code"].ToString(), out grant) || grant.Expires < DateTime.UtcNow)
                        {
                            return TokenError("invalid_grant", "Authorization code is invalid or expired.");
                        }

                        if (grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"])
                        {
                            return TokenError("invalid_grant", "client_id or redirect_uri does not match the authorization request.");
                        }

                        break;
                    case "refresh_token":
                        if (!refreshTokens.TryRemove(form["refresh_token"].ToString(), out grant))
                        {
                            return TokenError("invalid_grant", "Refresh token is invalid.");
                        }

                        if (grant.ClientId != clientId)
                        {
                            return TokenError("invalid_grant", "client_id does not match the refresh token.");
                        }

                        break;
                    default:
                        return TokenError("unsupported_grant_type", null);
                }

                var refreshToken = NewSecret();
                refreshTokens[refreshToken] = new Grant { ClientId = grant.ClientId, RedirectUri = grant.RedirectUri, User = grant.User };
                return Results.Json(new
                {
                    access_token = AccessToken(tokens, grant.User, grant.ClientId),
                    refresh_token = refreshToken,
                    token_type = "Bearer",
                    expires_in = (int)AccessTokenLifetime.TotalSeconds
                });
            });

            // No session is ended and nothing is revoked: codes, refresh tokens and access tokens
            // issued earlier stay valid, unlike PingFederate's logout.
            site.MapGet("/idp/startSLO.ping", (HttpRequest request) =>
            {
                var target = (string)request.Query["TargetResource"];
                return string.IsNullOrEmpty(target) ? Results.Text("You are signed out.") : Results.Redirect(target);
            });
        }

        private static string AccessToken(Tokens tokens, JsonObject user, string clientId)
        {
            return tokens.Issue(new JsonObject
            {
                ["userName"] = (string)user["user_name"],
                ["UserId"] = (string)user["user_m_id"],
                ["client_id"] = clientId,
                ["scope"] = "masu"
            }, Tokens.SignInIssuer, AccessTokenLifetime);
        }

        private static IResult TokenError(string error, string description)
        {
            return Results.Json(new { error, error_description = description }, statusCode: 400);
        }

        private static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }
    }
}
