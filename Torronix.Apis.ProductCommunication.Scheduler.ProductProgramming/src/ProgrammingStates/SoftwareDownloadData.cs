/*
 * Holds a node list for the software download. The parameterless constructor keeps an empty list,
 * and the other constructor stores the list it is given.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System.Collections.Generic;
    using Domain.Products;

    /// <summary>
    /// A data object for SoftwareDownloadState
    /// </summary>
    internal class SoftwareDownloadData
    {
        private List<Node> Nodes { get; set; } = new List<Node>();

        public SoftwareDownloadData(List<Node> nodes)
        {
            this.Nodes = nodes;
        }

        public SoftwareDownloadData()
        {
        }
    }
}
