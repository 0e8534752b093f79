using System;
using System.Runtime.Serialization;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// The exception that is thrown when a method call in an APCI database file with return value failure occurs.
    /// </summary>
    [Serializable]
    public class ApcidbException : Exception
    {
        protected ApcidbException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Function is stored as an Int16, so the function enum values must fit in a short or
            // reading them back will fail.
            Function = (ApciDb.ApciDbFunctions)info.GetInt16("Function");
            ReturnCode = info.GetByte("ReturnCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Function is written as the enum value, and the constructor above reads it back with
            // GetInt16, so the stored type must convert to a short.
            info.AddValue("Function", Function);
            info.AddValue("ReturnCode", ReturnCode);
        }    /// <summary>
        /// Default constructor initializing readonly variables.
        /// </summary>
        /// <param name="message">Error string describing the error encountered while invoking the method through APCIdb.</param>
        /// <param name="returnCode">Return code that was returned by the method in the APCIdb file.</param>
        public ApcidbException(string message, byte returnCode) : base(FormatMessage(message, returnCode, string.Empty))
        {
            // Function is left at its default value when this constructor is used.
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Constructor initializing readonly variables and STEP formatted error message string.
        /// </summary>
        /// <param name="message">Error string describing the error encountered while invoking the method through APCIdb.</param>
        /// <param name="returnCode">Return code that was returned by the method in the APCIdb file.</param>
        public ApcidbException(string message, byte returnCode, ApciDb.ApciDbFunctions function) : base(FormatMessage(message, returnCode, function.ToString()))
        {
            Function = function;
            ReturnCode = returnCode;
        }

        public ApciDb.ApciDbFunctions Function { get; private set; }
        public byte ReturnCode { get; private set; }

        /// <summary>
        /// Formats message to STEP expected return
        /// </summary>
        /// <param name="message">Error message string</param>
        /// <param name="returnCode">Return code</param>
        /// <param name="function">Name of APCIdb function</param>
        /// <returns>Formatted message string</returns>
        private static string FormatMessage(string message, byte returnCode, string function)
        {
            // An empty function name adds nothing after the return code. For example, "Open
            // failed", 3 and "Init" give "Open failed. Returncode = 3, Function = Init".
            return string.Format("{0}. Returncode = {1}{2}", message, returnCode, string.IsNullOrEmpty(function) ? function : string.Format(", Function = {0}", function));
        }
    }
}
