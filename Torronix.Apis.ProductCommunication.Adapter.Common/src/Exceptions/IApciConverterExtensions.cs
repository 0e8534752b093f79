/*
 * Contract for turning an APCI error into an exception, and parameter results into exceptions
 * keyed by string.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    internal interface IApciConverterExtensions
    {
        Exception GetExceptionFromApciError(Exception ex);

        Dictionary<string, Exception> GetParameterResultExceptions(IParameterResults results);
    }
}
