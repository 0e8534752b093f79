/*
 * Signals an architecture analysis failure; both constructors forward to Exception, and the
 * two-argument one keeps the underlying error as InnerException.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ArchitectureAnalyzerException : Exception
    {
        public ArchitectureAnalyzerException(string message) : base(message)
        {
            
        }

        public ArchitectureAnalyzerException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
