/*
 * Error for a kit that cannot be found; both constructors store 443 in ErrorCode, and NamsCode
 * hides the inherited constant of that name.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class KitNotFoundException : NamsClientException
    {
        public new const int NamsCode = 443;

        public KitNotFoundException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public KitNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
