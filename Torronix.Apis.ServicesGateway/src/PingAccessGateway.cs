using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.ServicesGateway.Exceptions;

namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// Adds bearer token, log ids and the optional subscription key to each request and wraps
    /// gateway errors in PingAccessGatewayException.
    /// </summary>
    internal class PingAccessGateway : IPingAccessGateway
    {
        private readonly string baseUrl;
        private readonly string azureSubscriptionKey;
        private readonly IHttpGateway httpGateway;
        private readonly IAuthenticationService authenticationService;
        private readonly ILog logger;
        /// <summary>
        /// Lets only one caller at a time check and refresh the token after a 401.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        private const string ExceptionMessage = "PingAccessGateway encountered an exception, see inner exception for details.";

        internal PingAccessGateway(IPingAccessConfig pingAccessConfig, IHttpGateway httpGateway,
            IAuthenticationService authenticationService, ILog logger)
        {
            // The config is checked after the gateway, so a null gateway is reported first when
            // both are null.
            this.httpGateway = httpGateway ?? throw new ArgumentNullException(nameof(httpGateway), "Gateway is not defined");

            if (pingAccessConfig is null)
            {
                throw new ArgumentNullException(nameof(pingAccessConfig));
            }

            baseUrl = pingAccessConfig.BaseUrl;
            azureSubscriptionKey = pingAccessConfig.AzureSubscriptionKey;

            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Built anew per request so each call carries the current access token and log ids.
        /// </summary>
        private async Task<Dictionary<string, string>> GetAdditionalHeaders()
        {
            var additionalHeaders = new Dictionary<string, string>();
            var securityTokenHeader = await GetSecurityToken();
            // Dictionary.Add throws if a log id or an extra header repeats the Authorization key.
            additionalHeaders.Add(securityTokenHeader.Key, securityTokenHeader.Value);

            foreach (var logId in GetLogIds())
            {
                additionalHeaders.Add(logId.Key, logId.Value);
            }

            // The subscription key header is only sent when the configured key has non-whitespace
            // text.
            if (!string.IsNullOrWhiteSpace(azureSubscriptionKey))
            {
                additionalHeaders.Add("x-gdsp-application-api-key", azureSubscriptionKey);
            }

            return additionalHeaders;
        }

        private async Task<KeyValuePair<string, string>> GetSecurityToken()
        {
            var accessToken = await authenticationService.GetAccessToken();
            return new KeyValuePair<string, string>("Authorization", $"Bearer {accessToken}");
        }

        private IEnumerable<KeyValuePair<string, string>> GetLogIds()
        {
            return logger.GetLogIds();
        }

        /// <summary>
        /// Executes an asynchronous HTTP GET request based on the <see paramref="request"/> provided by PingAccessGateway consumers.
        /// </summary>
        /// <param name="request">The PingAccess request entity to execute</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous GET request with the result of the <see cref="PingAccessResponse"/></returns>
        /// <exception cref="PingAccessGatewayException">A wrapper for all exceptions <see cref="HttpGateway.SendGetAsync"/> might throw</exception>
        public async Task<PingAccessResponse> GetAsync(PingAccessRequest request, CancellationToken token = default)
        {
            try
            {
                var url = RequestUrl(request);
                // Headers are fetched before the send, so a token lookup failure is not wrapped
                // here.
                var response = await httpGateway.SendGetAsync(url, await GetAdditionalHeaders(), token);
                return new PingAccessResponse(response.Content);
            }
            catch (HttpGatewayException ex)
            {
                logger.Error($"Error when sending a GET request to PingAccess gateway. {ex}");
                throw new PingAccessGatewayException($"{ExceptionMessage}\n{ex}", ex);
            }
        }

        /// <summary>
        /// Executes an asynchronous HTTP POST request based on the <see paramref="request"/> provided by PingAccessGateway consumers.
        /// In case of an invalid access token the client will try to refresh it and re-execute the POST call.
        /// If the client was unable to refresh the token or the request failed for some other reason, a PingAccessGatewayException will be thrown.
        /// </summary>
        /// <param name="request">The PingAccess request entity to execute</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous POST request with the result of the <see cref="PingAccessResponse"/></returns>
        /// <exception cref="PingAccessGatewayException">A wrapper for all exceptions <see cref="HttpGateway.SendPostAsync"/> and <see cref="PingAccessGateway.RetryPostAsync"/> might throw. Refer to the inner exception to see details.</exception>
        public async Task<PingAccessResponse> PostAsync(PingAccessRequest request, CancellationToken token = default)
        {
            return await PostAsync(request, new Dictionary<string, string>(), token);
        }
        
        public async Task<PingAccessResponse> PostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders, CancellationToken token = default)
        {
            try
            {
                var url = RequestUrl(request);
                var headers = await GetAdditionalHeaders();
                // Extra headers are added after the standard ones; a duplicate key throws
                // ArgumentException instead of overwriting.
                foreach (var extraHeader in extraHeaders)
                {
                    headers.Add(extraHeader.Key, extraHeader.Value);
                }
                var response = await httpGateway.SendPostAsync(url, request.Content, headers, token);
                return new PingAccessResponse(response.Content);
            }

            catch (HttpGatewayException ex)
            {
                logger.Error($"Error when sending a POST request to PingAccess gateway. {ex}");
                throw new PingAccessGatewayException(ExceptionMessage, ex);
            }
            catch (InvalidJwtTokenException ex)
            {
                logger.Error("Access token is no longer valid. Attempting to refresh the token and retry the request...\n" + ex);
                await semaphore.WaitAsync(token);
                try
                {
                    // Another caller may have refreshed the token while this one waited on the
                    // semaphore, so refreshing again is skipped.
                    if (await authenticationService.IsLoggedIn())
                    {
                        logger.Info("Access token is already valid. Skipping token refresh. Will now retry the request.");
                    }
                    else if (await authenticationService.HasRefreshToken())
                    {
                        await authenticationService.RefreshToken();
                        logger.Info("Successfully refreshed access token.");
                    }
                    else
                    {
                        logger.Error($"Invalid token and no refresh token available.\n{ex}");
                        throw new PingAccessGatewayException("Invalid token and no refresh token available.", ex);
                    }
                }
                finally
                {
                    // Released before the retry so other callers are not blocked for the length of
                    // a request.
                    semaphore.Release();
                }

                // Runs outside the catch for the first attempt, so a second 401 propagates as
                // InvalidJwtTokenException instead of looping.
                return await RetryPostAsync(request, extraHeaders, token);
            }
        }

        /// <summary>
        /// Repeats the POST with freshly built headers so the refreshed token is used.
        /// </summary>
        private async Task<PingAccessResponse> RetryPostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders, CancellationToken token = default)
        {
            logger.Trace("Entering");

            try
            {
                var url = RequestUrl(request);

                logger.Debug($"Send retry POST request to PingAccess gateway at {url}");
                var headers = await GetAdditionalHeaders();
                foreach (var extraHeader in extraHeaders)
                {
                    headers.Add(extraHeader.Key, extraHeader.Value);
                }
                var response = await httpGateway.SendPostAsync(url, request.Content, headers, token);

                logger.Trace("Leaving");
                return new PingAccessResponse(response.Content);
            }
            catch (HttpGatewayException ex)
            {
                logger.Error($"Error when sending a retry POST request to PingAccess gateway. {ex}");
                throw new PingAccessGatewayException(ExceptionMessage, ex);
            }

        }

        private string RequestUrl(PingAccessRequest request)
        {
            return $"{baseUrl}/{request.RelativePath}";
        }
    }
}
