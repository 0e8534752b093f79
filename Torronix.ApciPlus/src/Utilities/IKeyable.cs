/*
 * Exposes a single object-typed Key for implementing types.
 */
namespace Torronix.ApciPlus.Utilities
{
    internal interface IKeyable
    {
        object Key { get; }
    }
}
