/*
 * Internal target whose initialize and terminate calls both take an integer priority.
 */
namespace Torronix.ApciPlus.Architecture.Sessions
{
    internal interface ISessionTarget
    {
        void Initialize(int priority);
        void Terminate(int priority);
    }
}
