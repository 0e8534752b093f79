using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Base response of parameter read operation.
	/// </summary>
    public abstract class ParameterReaderResponseBase : ResponseBase
    {
        /// <summary>
        /// Parameters read from target.
        /// </summary>
        public IReadOnlyList<Parameter> ParameterResults { get; set; }

        /// <summary>
        /// Exceptions that occured while reading parameters.
        /// </summary>
        public List<Exception> Errors { get; set; }

        /// <summary>
        /// Base response of parameter read operation.
        /// </summary>
        /// <param name="result">Result of reading parameters.</param>
        protected ParameterReaderResponseBase(IReadOnlyList<Parameter> result)
        {
            ParameterResults = result;
            Errors = new List<Exception>();
        }
    }
}
