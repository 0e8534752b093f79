/*
 * Per-product entry whose ResponseResult.ChangesCommitted feeds NamsClient's parameter report
 * result.
 */
using Torronix.Apis.Domain.Products;


namespace Torronix.Apis.Nams.ReportParameterChanges
{
    internal class ParameterReportResponse
    {
        public Result ResponseResult { get; set; }
        public ProductId ProductId { get; set; }
    }
}
