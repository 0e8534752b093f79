/*
 * Reports a node of an unexpected type, as a separate type from MissingNodeException so absent and
 * mistyped nodes can be told apart.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class WrongTypeOfNodeException : Exception
    {
        public WrongTypeOfNodeException(string message) : base(message)
        {
        }

        public WrongTypeOfNodeException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
