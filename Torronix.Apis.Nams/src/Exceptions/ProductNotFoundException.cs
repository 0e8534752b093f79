/*
 * Error for a product that cannot be found; both constructors store 400 in ErrorCode, and NamsCode
 * hides the base class's constant.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class ProductNotFoundException : NamsClientException
    {
        public new const int NamsCode = 400;

        public ProductNotFoundException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public ProductNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
