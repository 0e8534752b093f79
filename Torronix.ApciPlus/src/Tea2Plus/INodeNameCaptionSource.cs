/*
 * Data source returning captions for one node name, or a dictionary of captions keyed by node name
 * for a set of names.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus
{
    public interface INodeNameCaptionSource : IDataSource
    {
        Dictionary<INodeName, INodeNameCaptions> GetCaptions(IEnumerable<INodeName> nodeNames);
        INodeNameCaptions GetCaptions(INodeName nodeName);
    }
}
