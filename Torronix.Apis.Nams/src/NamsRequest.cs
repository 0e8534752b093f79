/*
 * Base for every request: the constructor gives each instance a Header carrying the device id as
 * MachineId plus two fresh GUIDs, and a Requester whose JobId is the given job id or a new GUID.
 */
using System;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams
{
    public abstract class NamsRequest
    {
        public Header Header { get; set; }
        public Requester Requester { get; set; }

        protected NamsRequest(string deviceId, string jobId = null)
        {
            Header = CreateHeader(deviceId);
            Requester = CreateRequester(jobId);
        }

        private Header CreateHeader(string deviceId)
        {
            // TransactionId and MessageId come from separate GUID calls, so they differ within one
            // header.
            return new Header
            {
                Caller = "mobilett",
                CallerVersion = "2.5",
                TransactionId = Guid.NewGuid().ToString(),
                MachineId = deviceId,
                MessageId = Guid.NewGuid().ToString(),
                ModuleName = "NamsClient",
                ModuleVersion = "1.0"
            };
        }

        private Requester CreateRequester(string jobId)
        {
            return new Requester
            {
                UserId = string.Empty,
                ClientId = "000000",
                PartnerId = string.Empty,
                JobId = jobId ?? Guid.NewGuid().ToString()
            };
        }
    }
}
