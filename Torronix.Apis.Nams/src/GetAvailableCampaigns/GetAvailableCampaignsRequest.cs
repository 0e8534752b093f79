/*
 * Holds the product and update filter for a campaign-listing request; like OrderSoftwareRequest,
 * it reads its job identifier from the inherited Requester.
 */
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.OrderSoftware;

namespace Torronix.Apis.Nams.GetAvailableCampaigns
{
    /// <summary>
    ///     Encapsulates a request for <see cref="Operation.GetAvailableCampaigns" />
    /// </summary>
    /// <seealso cref="OrderSoftwareRequest" />
    internal class GetAvailableCampaignsRequest : NamsRequest
    {
        public string JobId => Requester.JobId;
        public Product Product { get; set; }
        public string UpdateFilter { get; set; }

        /// <summary>
        /// Only a device identifier is taken, and null goes to the base constructor as the job
        /// identifier.
        /// </summary>
        public GetAvailableCampaignsRequest(string deviceId) : base(deviceId, null)
        {
        }
    }
}
