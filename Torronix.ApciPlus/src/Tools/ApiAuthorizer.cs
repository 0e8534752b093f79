/*
 * Guards the entry points of the restricted internal APIs named in ClassAuthorization and
 * MethodAuthorization. No authorization for them is granted in this library, so every guarded
 * entry point refuses with UnauthorizedAccessException before it does any work.
 */
using System;

namespace Torronix.ApciPlus.Tools
{
    internal static class ApiAuthorizer
    {
        internal static void Authorize(ClassAuthorization feature)
        {
            throw new UnauthorizedAccessException(string.Format("Use of {0} is not authorized.", feature));
        }

        internal static void Authorize(MethodAuthorization feature)
        {
            throw new UnauthorizedAccessException(string.Format("Use of {0} is not authorized.", feature));
        }
    }
}
