using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Parameter monitoring response message containing list of values for the parameters to be monitored.
    /// </summary>
    /// <seealso cref="Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ResponseBase" />
    public class ParameterMonitoringResponse : ResponseBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterMonitoringResponse"/> class.
        /// </summary>
        /// <param name="monitoringValues">The monitoring values.</param>
        public ParameterMonitoringResponse(Dictionary<Parameter, MonitoringValue> monitoringValues)
        {
            // The dictionary is kept by reference and can be replaced through the setter.
            MonitoringValues = monitoringValues;
        }

        /// <summary>
        /// Gets or sets the parameters values that should be monitored.
        /// </summary>
        /// <value>
        /// The parameters that should be monitored.
        /// </value>
        public Dictionary<Parameter, MonitoringValue> MonitoringValues { get; set; }
    }
}
