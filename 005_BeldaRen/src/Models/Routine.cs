using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace BeldaRen.Models
{
    /// <summary>
    /// A test routine as the routine pages run it: its code and caption, its input value, the node
    /// that runs it, and per node the parameters to monitor while it runs.
    /// </summary>
    public class Routine
    {
        public string Code { get; set; }
        public string Caption { get; set; }
        public IValue InputValue { get; set; }
        public NodeId NodeId { get; set; }
        public Dictionary<NodeId, List<string>> ParameterToMonitor { get; set; }
    }
}
