/*
 * Chooses a concrete package type, since NodeProgrammingPackage is abstract. SoftwarePackageXml
 * gives the Tea2Plus package, SoftwarePackageReferences gives the Tea2 package, and an object with
 * neither gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    [JsonConverterFor(typeof(NodeProgrammingPackage))]
    public class NodeProgrammingPackageConverter : JsonConverterBase<NodeProgrammingPackage>
    {
        protected override NodeProgrammingPackage Deserialize(JObject jObject, List<string> memberNames)
        {
            // The Where clause tests the whole list rather than each name, so this is true exactly
            // when the property is present.
            if (memberNames.Where(x => memberNames.Contains("SoftwarePackageXml".ToLowerInvariant())).Any())
            {
                return jObject.ToObject<Tea2PlusNodeProgrammingPackage>();
            }
            else if (memberNames.Where(x => memberNames.Contains("SoftwarePackageReferences".ToLowerInvariant())).Any())
            {
                return jObject.ToObject<Tea2NodeProgrammingPackage>();
            }

            return null;
        }
    }
}
