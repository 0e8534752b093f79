/*
 * A flags set of product-configuration content kinds, with single bits 0x1 to 0x40 combinable by
 * OR and serialized by name.
 */
namespace Torronix.GDSP.NAMS.Contract.ProductConfiguration
{
    using System;

    using Newtonsoft.Json;

    using Newtonsoft.Json.Converters;

    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContentFilterType
    {
        General = 0x1,
        Nodes = 0x2,
        Variants = 0x4,
        Parameters = 0x8,
        CustomerAdaptations = 0x10,
        SalesCodes = 0x20,
        CommercialOrganization = 0x40,
    }
}
