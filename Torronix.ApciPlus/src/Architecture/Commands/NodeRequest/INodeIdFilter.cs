/*
 * A node request filter holding a replaceable list of node ids.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public interface INodeIdFilter : INodeRequestFilter
    {
        IList<INodeId> Nodes { get; set; }
    }
}
