/*
 * Outcome of a programming operation: message, numeric code and severity.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class OperationResult
    {
        public string Message { get; set; }
        public int ResultCode { get; set; }
        public SeverityType Severity { get; set; }
    }
}
