/*
 * Lists internal class identifiers with fixed, non-contiguous numeric values; every member carries
 * DebuggerBrowsable Never, and the explicit numbers, not declaration order, define each member's
 * value.
 */
using System.Diagnostics;

namespace Torronix.ApciPlus.Tools
{
    internal enum ClassAuthorization
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PatchWriter = 82,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DiagnosticServices = 105,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ApciSendReceive = 112,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ExpressionParser = 121,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Tea2PlusDefineDynamicDataIdentifierRequest = 129,
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Tea2PlusReadPeriodicDataRequest = 138
    }
}
