/*
 * Caller identity block; NamsRequest fills it, generating JobId when none is given.
 */
namespace Torronix.Apis.Nams
{

    public class Requester
    {
        public string UserId { get; set; }
        public string ClientId { get; set; }
        public string PartnerId { get; set; }
        public string JobId { get; set; }
    }
}
