using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    /// <summary>
    /// CompanyCode, PerformingUser, Parameters and ProductId are required.
    /// </summary>
    public class ParameterReport
    {
        /// <summary>
        /// Mandatory to specify the company where the current parameters reside.
        /// </summary>
        [Required]
        public Requester PerformingUser { get; set; }

        /// <summary>
        /// Required for every report.
        /// </summary>
        [Required]
        public string CompanyCode { get; set; }

        /// <summary>
        /// Optional is WS Repair Order Number.
        /// </summary>
        [MaxLength(7)]
        public string RepairOrderNumber { get; set; }

        /// <summary>
        /// List of ECU Parameters. Only for TEA2.
        /// </summary>
        [Required]
        public List<Parameter> Parameters { get; set; }

        /// <summary>
        /// Identifies the product that the parameters belong to.
        /// </summary>
        [Required]
        public ProductId ProductId { get; set; }
    }
}
