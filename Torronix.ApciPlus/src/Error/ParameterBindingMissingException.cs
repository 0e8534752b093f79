/*
 * Reports a defined parameter code that has no binding in the MSW part numbers of the vehicle's
 * nodes, so it cannot be read from any of them.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using System.Collections.Generic;
    using Torronix.ApciPlus.Tea2Plus.Entities;

    /// <summary>
    /// Exception thrown when a parameter has no binding in any of the given MSWs
    /// </summary>
    public class ParameterBindingMissingException : ParameterException {
        internal ParameterBindingMissingException(IEnumerable<string> msws, string parameterCode)
            : base(new Tea2PlusParameterId(parameterCode), new KeyNotFoundException(CreateMessage(msws, parameterCode))) {
        }

        private static string CreateMessage(IEnumerable<string> msws, string parameterCode) {
            return string.Format("No binding of parameter {0} in MSW {1}.", parameterCode, string.Join(", ", msws));
        }
    }
}
