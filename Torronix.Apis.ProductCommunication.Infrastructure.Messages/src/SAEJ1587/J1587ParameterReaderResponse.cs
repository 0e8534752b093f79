using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
    /// <summary>
    /// J1587 Reader response class.
    /// </summary>
    public sealed class J1587ParameterReaderResponse : ParameterReaderResponseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="J1587ParameterReaderResponse"/> class.
        /// </summary>
	    public J1587ParameterReaderResponse(IReadOnlyList<Parameter> parametersResult) : base( parametersResult )
	    {
	    }
    }
}
