using System;

namespace Torronix.Apis.Nams.ProductConfiguration
{
    /// <summary>
    /// Values are powers of two so they can be combined; a new member needs the next free bit, 64.
    /// </summary>
    [Flags]
    public enum ContentFilterType
    {
        General = 1,
        Nodes = 2,
        Variants = 4,
        Parameters = 8,
        CustomerAdaptations = 16,
        SalesCodes = 32
    }
}
