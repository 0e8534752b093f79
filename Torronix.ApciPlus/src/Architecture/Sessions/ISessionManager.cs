/*
 * Gives access to the per-connection session coordinators and resets every node on a connection
 * that the caller names.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Architecture.Sessions
{
    public interface ISessionManager
    {
        ISessionCoordinators SessionCoordinators { get; }

        /// <summary>
        /// Unlike ISessionCoordinator.ResetAll, this takes the connection explicitly rather than
        /// being bound to one.
        /// </summary>
        void ResetAllNodes(IConnection connection, ECUResetSubfunction resetType, bool forceReset);
    }
}
