using System.Collections.Generic;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
	/// <summary>
	/// Result of ISO15765 faults.
	/// </summary>
	public sealed class Iso15765FaultReaderResponse : FaultReaderResponseBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765.Iso15765FaultReaderResponse" /> class.
        /// </summary>
        /// <param name="faultResult">The fault result.</param>
        public Iso15765FaultReaderResponse(IReadOnlyList<Fault> faultResult) : base(faultResult)
        {
        }
    }
}
