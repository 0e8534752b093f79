/*
 * Response for a J1939 fault read. The constructor passes the faults to FaultReaderResponseBase,
 * which stores them as FaultResults and starts Errors as an empty list.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1939
{
	/// <summary>
	/// Result of J1939 faults.
	/// </summary>
	public sealed class J1939FaultReaderResponse : FaultReaderResponseBase
	{
		public J1939FaultReaderResponse(IReadOnlyList<Fault> faultResult) : base(faultResult)
		{
		}
	}
}
