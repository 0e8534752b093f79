/*
 * Identifies a product by a ChassisId, a VIN, or both. Equality requires both to match, with two
 * nulls counting as equal, so an id carrying only a VIN never equals one carrying the same VIN
 * plus a chassis.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Products
{
    public class ProductId
    {
        public ChassisId ChassisId { get; }
        public string Vin { get; }

        public ProductId(ChassisId chassisId)
        {
            ChassisId = chassisId;
        }

        public ProductId(string vin)
        {
            Vin = vin;
        }

        /// <summary>
        /// Newtonsoft.Json builds deserialised ids through this constructor, so both values are
        /// set.
        /// </summary>
        [JsonConstructor]
        public ProductId(ChassisId chassisId, string vin)
        {
            ChassisId = chassisId;
            Vin = vin;
        }

        public override string ToString()
        {
            var productIds = new List<string>();
            if (ChassisId != null)
            {
                productIds.Add(string.Format("Chassis ID = '{0}'", ChassisId));
            }

            if (!string.IsNullOrEmpty(Vin))
            {
                productIds.Add("VIN = '" + Vin + "'");
            }

            // Returns an empty string when neither part is present, and an empty VIN is left out
            // just like a null one.
            return string.Join(" ", productIds);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProductId;
            if (other == null)
            {
                return false;
            }

            return object.Equals(ChassisId, other.ChassisId) && string.Equals(Vin, other.Vin);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ChassisId != null ? ChassisId.GetHashCode() : 0) * 397) ^ (Vin != null ? Vin.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Reads the chassis parts directly, so it needs an id that has a ChassisId; the result has
        /// the shape {vin, chassisId: {series, number}}.
        /// </summary>
        public JObject ToJsonObject()
        {
            dynamic json = new JObject();
            json.vin = Vin;
            json.chassisId = new JObject();
            json.chassisId.series = ChassisId.ChassisSeries;
            json.chassisId.number = ChassisId.ChassisNumber;
            return json;
        }
    }
}
