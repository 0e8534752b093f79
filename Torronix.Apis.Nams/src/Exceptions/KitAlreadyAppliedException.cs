/*
 * Error for a kit that has already been applied; both constructors set ErrorCode to 460, and the
 * new NamsCode constant hides the base class member of that name.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class KitAlreadyAppliedException : NamsClientException
    {
        public new const int NamsCode = 460;

        public KitAlreadyAppliedException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public KitAlreadyAppliedException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
