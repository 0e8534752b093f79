/*
 * Error entry for a programming report whose values are set only by the constructor.
 */
namespace Torronix.Apis.Nams.ReportProgrammingChanges
{
    public class ProgrammingErrorReport
    {
        public ProgrammingErrorSeverity Severity
        {
            get;
        }

        public string Message
        {
            get;
        }

        public int ResultCode
        {
            get;
        }

        /// <summary>
        /// ResultCode is 0 unless given.
        /// </summary>
        public ProgrammingErrorReport(ProgrammingErrorSeverity severity, string message, int resultCode = 0)
        {
            Severity = severity;
            Message = message;
            ResultCode = resultCode;
        }

        public override string ToString()
        {
            // With message "x" and code 5 the text is "(severity : x - 5)", the severity written
            // by its own ToString.
            return $"({Severity} : {Message} - {ResultCode})";
        }
    }
}
