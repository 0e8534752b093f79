/*
 * Progress data for a node request; the node list is a concrete List rather than IList.
 */
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public interface INodeRequestProgressChangedArgs
    {
        List<INode> Nodes { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
