/*
 * Factory shape that builds a Session from its coordinating parent, a connection and a node id.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Sessions
{
    internal delegate Session CreateSessionDelegate(IFunctionalSessionCordinatable parent, IConnection key1, INodeId key2);
}
