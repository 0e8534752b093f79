/*
 * Holds the context that asynchronous operations report back through. A null CallingContext means
 * callbacks run on the worker thread that completes the operation.
 */
namespace Torronix.ApciPlus.Utilities
{
    public static class Async
    {
        public static ICallingContext CallingContext { get; set; }

        public static class Operation
        {
            /// <summary>
            /// A callback handed to ICallingContext.Invoke together with its state.
            /// </summary>
            public delegate void Callback(object state);
        }
    }
}
