/*
 * Tests that the product and product-history services built by the factory behave correctly
 * against a local HTTP server. The server answers every request with a fixed status and body and
 * records each request. Each test then checks the recorded paths, headers and bodies along with
 * the domain objects or exceptions returned. Factory wires test doubles for authentication,
 * logging and device ids to a configuration pointing at that server, so each test builds its
 * services the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Newtonsoft.Json.Linq;
using Torronix.Apis.ClientServices;
using Torronix.Apis.ClientServices.Factory;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.Exceptions;
using Xunit;

namespace BeldaRen.Tests.Services
{
    public class ClientServicesTests
    {
        /// <summary>
        /// Canned NAMS response with result code 0, chassis AB1/42 and one EMS node holding one
        /// module; the first test expects this node to map with IsTea2PlusNode true and part number
        /// 23456789.
        /// </summary>
        private const string ProductJson = @"{""Header"":{""Caller"":""NAMS"",""CallerVersion"":""3"",""TransactionId"":""t1""},
            ""Body"":{""Result"":{""ReturnCode"":0},""Product"":{""ProductId"":{""ChassisId"":{""Series"":""AB1"",""Number"":""42""}},""ModelId"":""FH"",
            ""Nodes"":[{""NodeTemplateId"":""EMS"",""NodeId"":{""NodeName"":{""Family"":1,""Type"":2,""Position"":0}},""Modules"":[{""PartNumber"":""23456789"",""Type"":""Msw""}]}]}}}";

        private static ProductServicesFactory Factory(LocalHttpServer server) =>
            new ProductServicesFactory(new TestAuthentication(), new TestLog(), new PingAccessConfig(server.BaseUrl, "key"), new TestDeviceIdReader());

        [Fact]
        public async Task ProductConfigurationFromNamsBecomesADomainProduct()
        {
            using var server = new LocalHttpServer(r => (200, ProductJson));

            var product = await Factory(server).CreateProductServices().GetProduct(new ChassisId("AB1", "42"));

            // Single() also fails the test unless GetProduct made exactly one HTTP request.
            Assert.Equal("/map/nams/v3/api/EmbeddedSoftware/GetProductConfiguration", server.Requests.Single().Path);
            Assert.Equal(new ChassisId("AB1", "42"), product.ProductId.ChassisId);
            var node = Assert.Single(product.Nodes);
            Assert.True(node.IsTea2PlusNode);
            Assert.Equal("23456789", node.Modules.Single().PartNumber);
        }

        [Fact]
        public async Task NamsErrorCodesBecomeTheirExceptions()
        {
            var code = 400;
            // The handler captures the local variable code, so each later assignment changes the
            // next response body while the status stays 500. The expected mapping is 400 to
            // ProductNotFoundException, 203 to ReportingToNamsException, and any other code such
            // as 999 to NamsClientException, each wrapped in ClientServicesException.
            using var server = new LocalHttpServer(r => (500, $"{{\"code\":{code},\"message\":\"m\",\"description\":\"d\",\"category\":\"c\"}}"));
            var services = Factory(server).CreateProductServices();

            var notFound = await Assert.ThrowsAsync<ClientServicesException>(() => services.GetProduct(new ChassisId("AB1", "42")));
            Assert.IsType<ProductNotFoundException>(notFound.InnerException);

            code = 203;
            var reporting = await Assert.ThrowsAsync<ClientServicesException>(() => services.GetProduct(new ChassisId("AB1", "42")));
            Assert.Equal(203, Assert.IsType<ReportingToNamsException>(reporting.InnerException).ErrorCode);

            code = 999;
            var other = await Assert.ThrowsAsync<ClientServicesException>(() => services.GetProduct(new ChassisId("AB1", "42")));
            Assert.Equal(999, Assert.IsType<NamsClientException>(other.InnerException).ErrorCode);
        }

        [Fact]
        public async Task ProductHistoryOpensASessionAndReportsClearedNodes()
        {
            // The same body answers every request, so Initialize is expected to read "s-1" from it
            // and the clear call receives the same body.
            using var server = new LocalHttpServer(r => (200, "{\"sessionId\":\"s-1\"}"));
            var history = Factory(server).CreateProductHistoryService();
            var product = new Product(new ProductId(new ChassisId("AB1", "42")));

            var sessionId = await history.Initialize(product);
            await history.FaultsClear(new List<NodeId> { new MidId("128"), new NodeNameId("1", "2") }, sessionId, product);

            Assert.Equal("s-1", sessionId);
            var clear = server.Requests.Last();
            Assert.Equal("/common-session/provider", clear.Path);
            Assert.Equal("clear", clear.Headers["x-gdsp-cds-subject"]);
            // Chassis AB1/42 is expected as series, two spaces, then the number zero-padded to six
            // digits.
            Assert.Equal("AB1  000042", clear.Headers["x-gdsp-cds-reference"]);
            // The request body is JSON whose payload field holds base64-encoded UTF-8 JSON;
            // decoding it should list the nodes in the order passed, with MidId as mid and the
            // NodeNameId type as the number 2.
            var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(clear.Body)["payload"])));
            Assert.Equal("128", (string)payload["nodes"][0]["mid"]);
            Assert.Equal(2, (int)payload["nodes"][1]["type"]);
        }
    }
}
