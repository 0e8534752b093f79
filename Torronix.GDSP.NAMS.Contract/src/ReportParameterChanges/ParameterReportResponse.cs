/*
 * Outcome of one parameter report, with both the result and the product id required.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    public class ParameterReportResponse
    {
        [Required]
        public Result ResponseResult { get; set; }

        [Required]
        public ProductId ProductId { get; set; }
    }
}
