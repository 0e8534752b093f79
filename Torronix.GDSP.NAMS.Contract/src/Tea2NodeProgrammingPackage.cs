using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// The dictionary is initialised as empty so that callers can add to it without a null check.
    /// </summary>
    public class Tea2NodeProgrammingPackage : NodeProgrammingPackage
    {
        /// <summary>
        /// Dictionary of ECU Softwares.
        /// Key: SGML Reference (/Reference).
        /// Value: Book name (ESSG/Identification_Info/Book_Name).
        /// </summary>
        public IDictionary<string, string> SoftwarePackageReferences { get; set; } = new Dictionary<string, string>();
    }
}
