/*
 * Extension form of ApciConverterExtensions, for code that converts APCI errors without source
 * nodes at hand.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal static class ApciConverterExtensionMethods
    {
        /// <inheritdoc cref="ApciConverterExtensions.GetExceptionFromApciError" />
        public static Exception GetExceptionFromApciError(this Exception ex)
        {
            return new ApciConverterExtensions().GetExceptionFromApciError(ex);
        }

        /// <inheritdoc cref="ApciConverterExtensions.GetParameterResultExceptions" />
        public static Dictionary<string, Exception> GetParameterResultExceptions(this IParameterResults results)
        {
            return new ApciConverterExtensions().GetParameterResultExceptions(results);
        }
    }
}
