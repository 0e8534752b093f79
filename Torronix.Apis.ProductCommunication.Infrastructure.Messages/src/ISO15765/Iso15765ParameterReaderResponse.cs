/*
 * Response for an ISO 15765 parameter read. The constructor hands the parameters to
 * ParameterReaderResponseBase, which stores them as ParameterResults and starts Errors as an empty
 * list.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
    /// <summary>
    /// Result response for ISO15765 readers.
    /// </summary>
    public sealed class Iso15765ParameterReaderResponse : ParameterReaderResponseBase
    {
        public Iso15765ParameterReaderResponse(IReadOnlyList<Parameter> parametersResult) : base( parametersResult )
	    {
	    }
    }
}
