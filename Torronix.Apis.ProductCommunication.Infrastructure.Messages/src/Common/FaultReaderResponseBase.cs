using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Faults;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Base response of read faults operation.
    /// </summary>
    public abstract class FaultReaderResponseBase : ResponseBase
    {
        /// <summary>
        /// Faults read from target.
        /// </summary>
        public IReadOnlyList<Fault> FaultResults { get; set; }

        /// <summary>
        /// Exceptions that occured while reading faults.
        /// </summary>
        public List<Exception> Errors { get; set; }


        /// <summary>
        /// Base response of read faults operation.
        /// </summary>
        /// <param name="result">read result.</param>
        protected FaultReaderResponseBase(IReadOnlyList<Fault> result)
        {
            // The result list is stored by reference, and a null list is not replaced.
            FaultResults = result;
            // The error list always starts empty, so Errors is non-null after construction unless
            // it is reassigned through its setter.
            Errors = new List<Exception>();
        }
    }
}
