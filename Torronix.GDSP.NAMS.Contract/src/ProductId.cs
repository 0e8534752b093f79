/*
 * Identifies a product by chassis id or VIN. Vin is limited to 17 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public class ProductId
    {
        public ChassisId ChassisId { get; set; }
        [StringLength(17)]
        public string Vin { get; set; }
    }
}
