/*
 * Error for a kit that cannot be applied; each constructor sets ErrorCode to 447, with the new
 * NamsCode constant hiding the base class constant.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class KitNotApplicableException : NamsClientException
    {
        public new const int NamsCode = 447;

        public KitNotApplicableException(string message) : base(message)
        {
            ErrorCode = NamsCode;
        }

        public KitNotApplicableException(string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = NamsCode;
        }
    }
}
