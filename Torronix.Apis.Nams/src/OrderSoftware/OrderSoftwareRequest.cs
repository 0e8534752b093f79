using System.Collections.Generic;

using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.OrderSoftware
{
    /// <summary>
    /// Represents information for retrieving parameters related to an Order software request.
    /// </summary>
    internal class OrderSoftwareRequest : NamsRequest
    {
        /// <summary>
        /// Gets or sets the operation the software is requested form.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public Operation Operation { get; set; }

        /// <summary>
        /// Gets or sets the product containing the serial number or VIN44 to retrieve software for.
        /// </summary>
        /// <value>
        /// The product.
        /// </value>
        public Product Product { get; set; }

        /// <summary>
        /// Gets or sets the requests nodes to retrieve software for.
        /// </summary>
        /// <value>
        /// The nodes.
        /// </value>
        public List<Node> RequestedNodes { get; set; }

        /// <summary>
        /// Gets or sets the repair order number for individual orders.
        /// </summary>
        /// <value>
        /// The repair order number.
        /// </value>
        public string RepairOrderNumber { get; set; }

        /// <summary>
        /// The Job identifier, for individual and block orders.
        /// </summary>
        /// <value>
        /// The job identifier.
        /// </value>
        public string JobId => Requester.JobId;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderSoftwareRequest"/> class.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="jobId">The job identifier.</param>
        public OrderSoftwareRequest(string deviceId, string jobId) : base(deviceId, jobId)
        {
        }
    }
}
