using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Base response of parameter write operation.
	/// </summary>
	public abstract class ParameterWriterResponseBase : ResponseBase
	{
		/// <summary>
		/// Gets a value indicating whether this <see cref="ParameterWriterResponseBase"/> is successful.
		/// </summary>
		public bool Successful { get; }

		/// <summary>
		/// Gets the <see cref="Parameter"/>'s that should be reported as last parameter change to the client.
		/// </summary>
		public IEnumerable<Parameter> ParametersToReport { get; }

		/// <summary>
		/// Gets list of parameter that include the parameters which failed in parameter update.
		/// </summary>
		public IEnumerable<string> Parameters { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterWriterResponseBase"/> class.
		/// </summary>
		/// <param name="successful">if set to <c>true</c> [successful].</param>
		/// <param name="parametersToReport">The parameters to report.</param>
		/// <param name="parameters">The parameters.</param>
		protected ParameterWriterResponseBase(bool successful, IEnumerable<Parameter> parametersToReport, IEnumerable<string> parameters)
		{
			Successful = successful;
			ParametersToReport = parametersToReport;
			Parameters = parameters;
		}
	}
}
