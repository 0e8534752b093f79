/*
 * Header plus body for a flash login key request, declared without RequestBase.
 */
namespace Torronix.GDSP.NAMS.Contract.ApciOnline
{
    public class FlashLoginKeyRequest
    {
        public Header Header { get; set; }

        public FlashLoginKeyRequestBody Body { get; set; }
    }
}
