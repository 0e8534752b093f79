/*
 * Result of a periodic data read: the parameters whose values arrived, and the errors met.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class ReadPeriodicDataResult : IReadPeriodicDataResult
    {
        private readonly List<IParameter> parameters;
        private readonly List<Exception> errors;

        public ReadPeriodicDataResult(IEnumerable<IParameter> parameters, IEnumerable<Exception> errors)
        {
            // A null sequence becomes an empty list, so Parameters and Errors are never null.
            this.parameters = new List<IParameter>(parameters ?? new IParameter[0]);
            this.errors = new List<Exception>(errors ?? new Exception[0]);
        }

        /// <summary>
        /// Both are read-only wrappers over the private lists, which nothing changes after
        /// construction.
        /// </summary>
        public ReadOnlyCollection<IParameter> Parameters => parameters.AsReadOnly();

        public ReadOnlyCollection<Exception> Errors => errors.AsReadOnly();
    }
}
