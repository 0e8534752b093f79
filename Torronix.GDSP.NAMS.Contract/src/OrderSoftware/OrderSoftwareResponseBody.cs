using System.Collections.Generic;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.OrderSoftware
{
    /// <summary>
    /// The packages are polymorphic. ContentReferences and Parameters may be null.
    /// </summary>
    public class OrderSoftwareResponseBody : ResponseBodyBase
    {
        /// <summary>
        /// This flag is separate from Result.ChangesCommitted.
        /// </summary>
        public bool IsChangesCommitted { get; set; }

        public List<Parameter> Parameters { get; set; }

        /// <summary>
        /// Contains an XML file of the SoftwarePaket for embedded flash in Workshop
        /// </summary>
        [JsonConverter(typeof(NodeProgrammingPackageConverter))]
        public List<NodeProgrammingPackage> SoftwarePackages { get; set; }

        /// <summary>
        /// SoftwarePackageReferences used to retrieve softwarePackageXml in Offboard Diag Scenario.
        /// FOR TEA2.
        /// </summary>
        public List<string> ContentReferences { get; set; }

        /// <summary>
        /// Indicates that SwM/OnBoard SWDL orderStatus is noNotification on at least one of the nodes. 
        /// </summary>
        public bool IsSwSame { get; set; }
    }
}
