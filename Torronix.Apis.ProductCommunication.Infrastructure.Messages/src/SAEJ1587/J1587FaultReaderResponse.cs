using System.Collections.Generic;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
    /// <summary>
    /// Fault reader response for J1587 protocol
    /// </summary>
    public sealed class J1587FaultReaderResponse : FaultReaderResponseBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="J1587FaultReaderResponse"/> class.
        /// </summary>
        /// <param name="faultResult">Result of fault reading operation.</param>
        public J1587FaultReaderResponse(IReadOnlyList<Fault> faultResult) : base(faultResult)
        {
        }
	}
}
