/*
 * Body reporting a programming outcome with a result, a product id and an optional node list.
 * Success is a non-nullable bool, so an omitted value reads as false.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.ReportProgrammingChanges
{
    public class ReportProgrammingChangesRequestBody : RequestBodyBase
    {
        [Required]
        public bool Success { get; set; }

        [Required]
        public OperationResult Result { get; set; }

        [Required]
        public ProductId ProductId { get; set; }

        public List<Node> ReportedNodes { get; set; }
    }
}
