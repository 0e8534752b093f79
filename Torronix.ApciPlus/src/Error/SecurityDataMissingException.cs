/*
 * Reports that no security data is known for an access that needs security access: which
 * operation on which identifier, the access level and the MSW part number and node it was wanted for.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Architecture.Entities;

    /// <summary>
    /// Exception thrown when the security data for an access level is missing
    /// </summary>
    public class SecurityDataMissingException : Exception {
        internal SecurityDataMissingException(AccessOperation operation, ushort identifier, byte accessLevel, string msw, INodeId nodeId)
            : base(CreateMessage(operation, identifier, accessLevel, msw, nodeId)) {
        }

        private static string CreateMessage(AccessOperation operation, ushort identifier, byte accessLevel, string msw, INodeId nodeId) {
            return string.Format("No security data for {0} of identifier {1:X4} at access level {2} (MSW {3}, node {4}).",
                operation, identifier, accessLevel, msw, nodeId);
        }
    }
}
