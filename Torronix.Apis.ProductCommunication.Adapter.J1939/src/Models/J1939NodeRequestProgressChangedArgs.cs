/*
 * Reports node-request progress with the nodes found so far, a percentage and caller state.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939NodeRequestProgressChangedArgs : INodeRequestProgressChangedArgs
    {
        public J1939NodeRequestProgressChangedArgs(List<J1939Node> nodes, int progressPercentage, object userState)
        {
            // Cast plus ToList makes a new list, so later changes to the caller's list are not
            // seen. A null list throws ArgumentNullException.
            Nodes = nodes.Cast<INode>().ToList();
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }

        public List<INode> Nodes { get; }
        public int ProgressPercentage { get; }
        public object UserState { get; }
    }
}
