/*
 * Wraps a failing return code from a named UWA Admin API function. The message shows the function
 * name and the code. The code is kept both as the raw short and cast to ErrorCodes, so callers can
 * branch on ErrorCode.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// The exception that is thrown to indicate that an error has occurred in UWA
    /// </summary>
    public class UwaAdminException : Exception {

        internal UwaAdminException(string functionName, short retVal)
                : base(CreateMessage(functionName, retVal)) {
            FunctionName = functionName;
            RetVal = retVal;
            ErrorCode = (ErrorCodes)retVal;
        }

        private static string CreateMessage(string functionName, short retVal) {
            // {1:x2} gives lowercase hex with at least two digits, and a negative short prints all
            // four digits, so -1 shows as 0xffff.
            return string.Format("UWA Admin API function \"{0}\" returned 0x{1:x2}.", functionName, retVal);
        }

        /// <summary>
        /// Gets or sets name of the function that caused the exception
        /// </summary>
        protected string FunctionName {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the return value of the function that caused the exception
        /// </summary>
        protected short RetVal {
            get;
            private set;
        }

        /// <summary>
        /// Gets an error code describing the cause of the exception
        /// </summary>
        public ErrorCodes ErrorCode {
            get;
            private set;
        }
    }
}
