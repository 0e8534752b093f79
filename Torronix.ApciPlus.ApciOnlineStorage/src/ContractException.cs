/*
 * An ArgumentException subtype whose three constructors pass any message and inner exception
 * unchanged to the base class.
 */
using System;

namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public class ContractException : ArgumentException
    {
        public ContractException()
        {
        }

        public ContractException(string message)
            : base(message)
        {
        }

        public ContractException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
