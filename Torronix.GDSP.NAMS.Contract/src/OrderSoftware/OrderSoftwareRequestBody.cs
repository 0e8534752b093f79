/*
 * Body ordering software for a product. Product and Operation are required. RequestedNodes is an
 * optional list whose node ids and modules go through the node converters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.OrderSoftware
{
    public class OrderSoftwareRequestBody : RequestBodyBase
    {
        [Required]
        public Product Product { get; set; }

        [Required]
        public Operation Operation { get; set; }

        /// <summary>
        /// Mandatory for Tea2+ SwM.
        /// </summary>
        public string RepairOrderNumber { get; set; }

        public List<Node> RequestedNodes { get; set; }
    }
}
