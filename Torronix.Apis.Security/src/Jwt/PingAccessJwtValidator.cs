/*
 * Validates an access token by sending a GET with it as the Bearer header to the configured base
 * URL plus "/map/ping/". Any success status counts as valid, and the body is then not read. A 401
 * becomes InvalidJwtTokenException, and any other failing status becomes HttpRequestException;
 * both carry the status and the response body. Every exception, including transport errors, is
 * logged and rethrown unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Exceptions;

namespace Torronix.Apis.Security.Jwt
{
    public class PingAccessJwtValidator : IJwtValidator
    {
        private readonly string url;
        private readonly ILog logger;
        private readonly string azureSubscriptionKey;

        public PingAccessJwtValidator(IPingAccessConfig pingAccessConfig, ILog logger)
        {
            // Both dependencies are checked here, so Validate needs no null checks. The URL and
            // key are read once, so later config changes are not picked up.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            if (pingAccessConfig == null)
            {
                throw new ArgumentNullException(nameof(pingAccessConfig));
            }

            // BaseUrl is joined as is, so a trailing slash on it produces a double slash in the
            // path.
            url = pingAccessConfig.BaseUrl + "/map/ping/";
            azureSubscriptionKey = pingAccessConfig.AzureSubscriptionKey;
        }

        public async Task Validate(string jwt)
        {
            try
            {
                // A new HttpClient is created for every call and disposed afterwards.
                using (var httpClient = new HttpClient())
                {
                    // Setting Necessary Headers
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
                    // The API key header is sent only when the configured key is not blank.
                    if (!string.IsNullOrWhiteSpace(azureSubscriptionKey))
                    {
                        httpClient.DefaultRequestHeaders.Add("x-gdsp-application-api-key", azureSubscriptionKey);
                    }

                    using (HttpResponseMessage response = await httpClient.GetAsync(url))
                    {
                        if (response.IsSuccessStatusCode)
                            return;


                        // IF unsuccessful , Throw appropiate exceptions
                        string errorMsg = await response.Content.ReadAsStringAsync();

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new InvalidJwtTokenException($"Ping Access denied the ping request. Access " +
                                                               $"token is invalid. Status: {response.StatusCode}. Response = {errorMsg}");
                        }

                        throw new HttpRequestException($"Unable to validate access token due to network issues. " +
                                                       $"Status: {response.StatusCode}. Response = {errorMsg}");
                    }
                }

            }
            catch (Exception e)
            {
                logger.Error($"Unable to validate JWT token. {e}");
                throw;
            }

        }

    }
}
