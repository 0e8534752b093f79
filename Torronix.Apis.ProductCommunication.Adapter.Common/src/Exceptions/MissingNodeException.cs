/*
 * Thrown when an expected node is absent; there is no parameterless constructor, so a message is
 * always required.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class MissingNodeException : Exception
    {
        public MissingNodeException(string message) : base(message)
        {
        }

        public MissingNodeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
