/*
 * Enumerates node sessions and looks one up by its node identifier.
 */
using System.Collections;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Sessions
{
    public interface ISessions : IEnumerable<ISession>
    {
        ISession this[INodeId key] { get; }
    }
}
