using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
    /// <summary>
    /// Provides the ESW programmer response for J1587 Adapters Ecu Software Programmer completed response.
    /// </summary>
    public sealed class J1587EswProgrammerCompletedResponse : EswProgrammerResponseBase
	{
		/// <summary>
		/// Is true if the programming was cancelled.
		/// </summary>
		public bool IsCancelled { get; }

		/// <summary>
		/// Is the parameters that fails programming.
		/// </summary>
		public List<Parameter> FailedParameters { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="J1587EswProgrammerCompletedResponse"/> class.
		/// </summary>
		/// <param name="nodeId">Is the requested Node Id.</param>
		/// <param name="failedParameters">Il the failed parameters.</param>
		/// <param name="isCancelled">Is true if the programming is cancelled.</param>
		public J1587EswProgrammerCompletedResponse(MidId nodeId, List<Parameter> failedParameters = null, bool isCancelled = false) : base( nodeId )
		{
			// Defaults to false, so callers that omit the flag report a programming run that was
			// not cancelled.
			IsCancelled = isCancelled;
			// A null argument becomes an empty list, so readers can enumerate FailedParameters
			// without a null check.
			FailedParameters = failedParameters ?? new List<Parameter>();
		}
	}
}
