/*
 * Tests the Ping Access gateway's token-refresh retry and error wrapping against a local HTTP
 * server. The server chooses its reply from each recorded request's method or Authorization
 * header, and the assertions count the recorded requests to prove how many attempts were made.
 */
using System.Linq;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Configuration;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Exceptions;
using Torronix.Apis.ServicesGateway.Factory;
using Xunit;

namespace BeldaRen.Tests.Services
{
    public class ServicesGatewayTests
    {
        [Fact]
        public async Task PostIsRetriedOnceWithARefreshedTokenAfterA401()
        {
            // Only the first token is rejected, so the test passes only if the retry sends a
            // different, refreshed token.
            using var server = new LocalHttpServer(r => r.Authorization == "Bearer token-1" ? (401, "expired") : (200, "{\"ok\":true}"));
            var authentication = new TestAuthentication();
            // The trailing slash on the base URL plus "map/logs/" must still give the path
            // "/map/logs/" with no doubled slash.
            var gateway = new ServicesGatewayFactory(authentication, new TestLog(), new PingAccessConfig(server.BaseUrl + "/", "key")).CreatePingAccessGateway();

            var response = await gateway.PostAsync(new PingAccessRequest("map/logs/", "[]"));

            Assert.Equal("{\"ok\":true}", response.Content);
            Assert.Equal(new[] { "Bearer token-1", "Bearer token-2" }, server.Requests.Select(r => r.Authorization));
            Assert.All(server.Requests, r => Assert.Equal("/map/logs/", r.Path));
        }

        [Fact]
        public async Task GetWrapsServerErrorsAndPostWithoutRefreshTokenGivesUp()
        {
            using var server = new LocalHttpServer(r => r.Method == "GET" ? (500, "broken") : (401, "expired"));
            // With refresh disabled, a 401 on POST must end in an exception without a second
            // attempt, which the POST count checks.
            var authentication = new TestAuthentication { CanRefresh = false };
            var gateway = new ServicesGatewayFactory(authentication, new TestLog(), new PingAccessConfig(server.BaseUrl, null)).CreatePingAccessGateway();

            var getError = await Assert.ThrowsAsync<PingAccessGatewayException>(() => gateway.GetAsync(new PingAccessRequest("map/nams/", null)));
            Assert.IsType<HttpGatewayException>(getError.InnerException);
            await Assert.ThrowsAsync<PingAccessGatewayException>(() => gateway.PostAsync(new PingAccessRequest("map/nams/", "{}")));
            Assert.Equal(1, server.Requests.Count(r => r.Method == "POST"));
        }
    }
}
