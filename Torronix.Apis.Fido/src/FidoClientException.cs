/*
 * Raised for a failed server call; its message appends the raw server response, which
 * ServerResponse also keeps unaltered.
 */
using System;

namespace Torronix.Apis.Fido
{

    public class FidoClientException : Exception
    {
        public string ServerResponse { get; }

        public FidoClientException(string message, string serverResponse) : 
            base($"{message} See server response below.\n{serverResponse}")
        {
            ServerResponse = serverResponse;
        }
    }
}
