using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Represents a parameter monitoring operation..
    /// </summary>
    public interface IParameterMonitoringOperation
    {
        /// <summary>
        /// Parameters to be monitored.
        /// </summary>
        Dictionary<Node, List<string>> ParameterCodes { get; set; }

        /// <summary>
        /// Time in ms between monitoring response messages sent to the client.
        /// </summary>
        uint MonitoringInterval { get; set; }

        /// <summary>
        /// Returns whether this monitoring operation is valid.
        /// </summary>
        bool IsValid();
    }
}
