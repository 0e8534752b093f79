/*
 * Wraps a J1939NodeProperties flag value with two mask queries. The parameterless constructor
 * leaves Flags at the enum's zero value.
 */
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939NodeRequestProperties : INodeRequestProperties
    {
        public J1939NodeRequestProperties()
        {
        }

        public J1939NodeRequestProperties(J1939NodeProperties flags) : this()
        {
            Flags = flags;
        }
        /// <summary>
        /// True when every flag in the mask is set in Flags.
        /// </summary>
        public bool HasAllFlags(J1939NodeProperties nodePropertyMask)
        {
            return (Flags & nodePropertyMask) == nodePropertyMask;
        }

        /// <summary>
        /// Enum.HasFlag also requires every mask bit, so this answers the same as HasAllFlags, and
        /// a zero mask gives true for both.
        /// </summary>
        public bool HasFlag(J1939NodeProperties nodePropertyMask)
        {
            return Flags.HasFlag(nodePropertyMask);
        }

        public J1939NodeProperties Flags { get; }
    }
}
