/*
 * Checks that a storage request keeps its metadata and payload. It also checks that the metadata's
 * text joins architecture, database version, APCI version and correlation id with colons.
 */
using Torronix.ApciPlus.ApciOnlineStorage;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class ApciOnlineStorageTests
    {
        [Fact]
        public void RequestCarriesMetaDataWithOneCorrelationIdAndThePayload()
        {
            var metaData = new MetaData { Architecture = "Tea2", DatabaseVersion = "000.009.001.0", ApciVersion = "1.2" };
            var request = new Request(metaData, new Payload { Bytes = new byte[] { 1, 2, 3 } });

            var text = request.MetaData.ToString();

            Assert.StartsWith("Tea2:000.009.001.0:1.2:", text);
            // A second ToString gives the same text, so the correlation id is fixed once per
            // metadata instance.
            Assert.Equal(text, request.MetaData.ToString());
            Assert.EndsWith(request.MetaData.CorrelationId, text);
            Assert.Equal(new byte[] { 1, 2, 3 }, request.Payload.Bytes);
        }
    }
}
