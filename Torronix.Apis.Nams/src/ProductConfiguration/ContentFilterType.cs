/*
 * Bit flags that choose which parts of a product configuration to fetch; values combine with |, so
 * All is 1+2+4+8+16+32 = 63.
 */
using System;

namespace Torronix.Apis.Nams.ProductConfiguration
{
    [Flags]
    public enum ContentFilterType
    {
        None = 0,
        General = 1,
        Nodes = 2,
        Variants = 4,
        Parameters = 8,
        CustomerAdaptations = 16,
        SalesCodes = 32,

        // Combinations that callers ask for by name.
        All = General | Nodes | Variants | Parameters | CustomerAdaptations | SalesCodes,
        /// <summary>
        /// Software and productId are both 3, so each equals General | Nodes.
        /// </summary>
        Software = General | Nodes,
        productId = General | Nodes
    }
}
