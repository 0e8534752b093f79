using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
	/// <summary>
	/// Writer response for ISO15765 protocol
	/// </summary>
	public sealed class Iso15765ParameterWriterResult : ParameterWriterResponseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Iso15765ParameterWriterResult" /> class.
		/// </summary>
		/// <param name="sucessful">True if the parameter update is success for all parameters.</param>
		/// <param name="parametersToReport">List of parameters, that have values updated.</param>
		/// <param name="parameters">List of parameter that include the parameters which failed in parameter update.</param>
		public Iso15765ParameterWriterResult(bool sucessful, IEnumerable<Parameter> parametersToReport, List<string> parameters) : base( sucessful, parametersToReport, parameters )
		{
		}
	}
}
