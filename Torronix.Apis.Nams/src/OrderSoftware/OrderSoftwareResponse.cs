/*
 * Reply to OrderSoftware: commit and same-software flags, returned parameters, the Result, content
 * references and node packages whose concrete type decides how the software is carried.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;

namespace Torronix.Apis.Nams.OrderSoftware
{
    public class OrderSoftwareResponse
    {
        public bool ChangesCommitted { get; set; }
        public bool IsSWSame { get; set; }
        public List<Parameter> Parameters { get; set; }
        public Result Result { get; set; }
        public List<string> ContentReferences { get; set; }

        public List<NodeProgrammingPackage> SoftwarePackages { get; set; }
    }
}
