/*
 * Body asking for the updates of one product. During validation, EnumDataType rejects UpdateFilter
 * values that are not UpdateFilterType members.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class AvailableUpdatesRequestBody : RequestBodyBase
    {
        [Required]
        public ProductId ProductId { get; set; }

        [Required]
        [EnumDataType(typeof(UpdateFilterType))]
        public UpdateFilterType UpdateFilter { get; set; }
    }
}
