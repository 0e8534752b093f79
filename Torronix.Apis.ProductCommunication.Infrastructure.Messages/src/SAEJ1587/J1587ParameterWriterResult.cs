using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
    /// <summary>
    /// Writer response for J1587 protocol
    /// </summary>
	public sealed class J1587ParameterWriterResult : ParameterWriterResponseBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="J1587ParameterWriterResult"/> class.
        /// </summary>
        /// <param name="sucessful">True if the parameter update is success for all parameters</param>
        /// <param name="parametersToReport">List of parameters, that have values updated.</param>
        /// <param name="parameters">List of parameter that include the parameters which failed in parameter update</param>
        public J1587ParameterWriterResult(
            bool sucessful,
            IEnumerable<Parameter> parametersToReport,
            IEnumerable<string> parameters
            ) : base(sucessful, parametersToReport, parameters)
        {
        }
	}
}
