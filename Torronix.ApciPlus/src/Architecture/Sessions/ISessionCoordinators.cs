/*
 * Looks up the session coordinator that belongs to a given connection.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Sessions
{
    public interface ISessionCoordinators
    {
        ISessionCoordinator this[IConnection key] { get; }
    }
}
