/*
 * Lets callers test InvokeRequired, then route a callback with state through Invoke.
 */
namespace Torronix.ApciPlus.Utilities
{
    public interface ICallingContext
    {
        void Invoke(Async.Operation.Callback callback, object state);

        bool InvokeRequired { get; }
    }
}
