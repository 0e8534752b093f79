/*
 * Error for a software lock that already exists; both constructors set ErrorCode to 850, and the
 * new NamsCode constant hides the inherited one of the same name.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class SoftwareLockAlreadyExistsException : NamsClientException
    {
        public new const int NamsCode = 850;

        public SoftwareLockAlreadyExistsException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public SoftwareLockAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
