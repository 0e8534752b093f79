/*
 * Reports a node whose logical address is not among the DoIP entities found on the network. The
 * addresses that were found are listed in the message; the exception that showed the node missing,
 * if any, is the inner exception.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Exception thrown when a node cannot be reached over DoIP
    /// </summary>
    public class NodeNotFoundOnDoipException : Exception {
        internal NodeNotFoundOnDoipException(ushort logicalAddress, IEnumerable<ushort> foundLogicalAddresses)
            : this(logicalAddress, foundLogicalAddresses, null) {
        }

        internal NodeNotFoundOnDoipException(ushort logicalAddress, IEnumerable<ushort> foundLogicalAddresses, Exception innerException)
            : base(CreateMessage(logicalAddress, foundLogicalAddresses), innerException) {
        }

        private static string CreateMessage(ushort logicalAddress, IEnumerable<ushort> foundLogicalAddresses) {
            return string.Format("Node {0:X4} not found on DoIP. Found logical addresses: {1}.", logicalAddress,
                string.Join(", ", foundLogicalAddresses.Select(a => a.ToString("X4"))));
        }
    }
}
