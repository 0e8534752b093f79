/*
 * Error raised around reporting to the service; both constructors set ErrorCode to 203, with
 * NamsCode hiding the base class constant.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class ReportingToNamsException : NamsClientException
    {
        public new const int NamsCode = 203;

        public ReportingToNamsException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public ReportingToNamsException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
