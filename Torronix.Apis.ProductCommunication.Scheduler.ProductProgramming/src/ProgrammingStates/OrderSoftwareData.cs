using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Nams.OrderSoftware;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// Class with Order Software data.
    /// </summary>
    internal class OrderSoftwareData
    {
        /// <summary>
        /// Empty constructor for the OrderSoftwareData needed by the IStateData interface
        /// </summary>
        public OrderSoftwareData()
        {

        }

        /// <summary>
        /// OrderSoftwareData constructor.
        /// </summary>
        public OrderSoftwareData(OrderSoftwareResponse orderSoftwareResponse, string jobId) :
            this(orderSoftwareResponse.Parameters, jobId, orderSoftwareResponse.SoftwarePackages, orderSoftwareResponse.ContentReferences)
        {
        }        

        /// <summary>
        /// OrderSoftwareData constructor.
        /// </summary>
        public OrderSoftwareData(IEnumerable<Parameter> parameters, string jobId, IEnumerable<NodeProgrammingPackage> softwarePackages, IEnumerable<string> contentReferences)
        {
            // Values are stored as passed; a null argument replaces the empty-list default with
            // null.
            Parameters = parameters;
            JobId = jobId;
            SoftwarePackages = softwarePackages;
            ContentReferences = contentReferences;
        }

        /// <summary>
        /// Job Id of the programming flow
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// List of parameters received from order software
        /// </summary>
        public IEnumerable<Parameter> Parameters { get; set; } = new List<Parameter>();

        /// <summary>
        /// List of software packages received from order software
        /// </summary>
        public IEnumerable<NodeProgrammingPackage> SoftwarePackages { get; set; } = new List<NodeProgrammingPackage>();

        /// <summary>
        /// List of content references received from order software
        /// </summary>
        public IEnumerable<string> ContentReferences { get; set; } = new List<string>();

    }
}
