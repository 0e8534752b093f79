/*
 * Exception for a failed ISO 13400 confirmation; it keeps the result code for callers, builds its
 * message from the code's enum name and wraps the exception that caused it.
 */
using System;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class DoipNegativeConfirmException : Exception
    {
        readonly DoIp_Result result;

        public DoipNegativeConfirmException(DoIp_Result result, Exception inner)
            : base(CreateMessage(result), inner)
        {
            this.result = result;
        }

        public DoIp_Result Result
        {
            get { return result; }
        }

        private static string CreateMessage(DoIp_Result result)
        {
            return string.Format("ISO13400 Error: {0}.", result);
        }
    }
}
