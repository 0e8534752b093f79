/*
 * Message-only exception that derives from plain Exception, not from HttpGatewayException.
 */
using System;

namespace Torronix.Apis.ServicesGateway.Exceptions
{
    public class SecurityTokenMissingException : Exception
    {
        public SecurityTokenMissingException(string message) : base(message)
        {
            
        }
    }
}
