using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// Contains return information from transaction execution.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Additional key value pair that can be provided with the return value.
        /// </summary>
        public List<AdditionalInfo> AdditionalInfos { get; set; }
        /// <summary>
        /// Whether the changes were successfully committed on the ECU(s) or not (for SwM only).
        /// </summary>
        public bool ChangesCommitted { get; set; }
        /// <summary>
        /// Additional message from execution.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Return code from execution.
        /// </summary>
        public int ReturnCode { get; set; }
        /// <summary>
        /// Severity for the return code.
        /// </summary>
        public SeverityType Severity { get; set; }
        /// <summary>
        /// All data is withdrawn and replaced for this transaction.
        /// </summary>
        /// <remarks>
        /// This is only used for the GetProductConfiguration service and WS Transactions.
        /// </remarks>
        public bool? Withdrawn { get; set; }
    }
}
