/*
 * Carries the parameters changed on a vehicle product, together with the repair order number they
 * were changed under.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.ReportParameterChanges
{
    public class ReportParameterChangesRequest : NamsRequest
    {
        public IList<Parameter> Parameters { get; set; }
        public Product Product { get; set; }
        public string RepairOrderNumber { get; set; }

        /// <summary>
        /// Only the device identifier is given here, and null is passed as the base's job
        /// identifier.
        /// </summary>
        public ReportParameterChangesRequest(string deviceId) : base(deviceId, null)
        {
        }
    }
}
