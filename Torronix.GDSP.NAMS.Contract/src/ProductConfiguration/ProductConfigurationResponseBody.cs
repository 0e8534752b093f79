using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract.ProductConfiguration
{
    /// <summary>
    /// Product may be null. The LockedNodes rule is described below.
    /// </summary>
    public class ProductConfigurationResponseBody : ResponseBodyBase
    {
        public Product Product { get; set; }

        /// <summary>
        /// List of locked codings modules. Unlocked if not set or null.
        /// </summary>
        public List<SwLockedNode> LockedNodes { get; set; }
    }
}
