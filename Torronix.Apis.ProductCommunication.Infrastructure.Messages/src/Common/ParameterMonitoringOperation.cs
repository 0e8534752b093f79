using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Represents a parameter monitoring operation.
    /// </summary>
    public class ParameterMonitoringOperation : IParameterMonitoringOperation
    {
        /// <summary>
        /// Parameters to be monitored.
        /// </summary>
        public Dictionary<Node, List<string>> ParameterCodes { get; set; }

        /// <summary>
        /// Time in ms between monitoring response messages sent to the client.
        /// </summary>
        public uint MonitoringInterval { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parameterCodes">Codes of parameters to be monitored</param>
        /// <param name="monitoringInterval">Monitoring interval in ms.</param>
        public ParameterMonitoringOperation(Dictionary<Node, List<string>> parameterCodes, uint monitoringInterval)
        {
            // Stored by reference, and the interval is in milliseconds.
            ParameterCodes = parameterCodes;
            MonitoringInterval = monitoringInterval;
        }

        /// <summary>
        /// Constructor for parameters monitored on the node that runs the routine, once a second.
        /// </summary>
        /// <param name="parameterCodes">Codes of parameters to be monitored</param>
        public ParameterMonitoringOperation(IEnumerable<string> parameterCodes)
        {
            RoutineNodeParameterCodes = parameterCodes.ToList();
            MonitoringInterval = 1000;
        }

        /// <summary>
        /// Codes of parameters monitored on the node that runs the routine, set by the constructor that takes no node.
        /// </summary>
        public List<string> RoutineNodeParameterCodes { get; }

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public ParameterMonitoringOperation()
        {

        }

        /// <summary>
        /// Returns whether this monitoring operation is valid.
        /// </summary>
        public bool IsValid()
        {
            // Invalid when ParameterCodes is null, which is the case after the parameterless
            // constructor. A map containing nodes with empty code lists still counts as valid.
            return this.ParameterCodes != null && this.ParameterCodes.Any();
        }
    }
}
