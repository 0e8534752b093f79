/*
 * Holds the NodeProperties flags a node request asks for, defaulting to AllExceptCaptions when
 * none are given. HasFlag tests whether any bit of the mask is set, and HasAllFlags whether all
 * are. Setting Flags replaces the whole set.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;

namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    public class NodeRequestProperties : INodeRequestProperties
    {
        public NodeRequestProperties()
        {
            Flags = NodeProperties.AllExceptCaptions;
        }

        public NodeRequestProperties(NodeProperties flags)
        {
            Flags = flags;
        }

        public NodeProperties Flags { get; set; }

        public bool HasFlag(NodeProperties parameterPropertyMask)
        {
            return (Flags & parameterPropertyMask) != 0;
        }

        public bool HasAllFlags(NodeProperties parameterPropertyMask)
        {
            return (Flags & parameterPropertyMask) == parameterPropertyMask;
        }
    }
}
