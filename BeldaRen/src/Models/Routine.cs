using System.Collections.Generic;
using System.Windows.Input;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace BeldaRen.Models
{
    /// <summary>
    /// A test routine as the routine pages run it: its code and caption, its input value, the node
    /// that runs it, and per node the parameters to monitor while it runs.
    /// </summary>
    public class Routine : IRoutine
    {
        public string Code { get; set; }
        public string Caption { get; set; }
        public IValue InputValue { get; set; }
        public NodeId NodeId { get; set; }
        public Dictionary<NodeId, List<string>> ParameterToMonitor { get; set; }

        /// <summary>
        /// Executed with the last status when the routine has ended without error; null for none.
        /// </summary>
        public ICommand OnCompleteCommand { get; set; }

        /// <summary>
        /// Executed with each status that tells of a condition of the routine not met; null for none.
        /// </summary>
        public ICommand OnCondition { get; set; }
    }
}
