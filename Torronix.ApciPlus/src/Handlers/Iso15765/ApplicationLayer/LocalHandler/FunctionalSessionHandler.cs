/*
 * A SessionControl subclass with no behavior of its own: all its session handling comes from the
 * base class, set up by the three constructor arguments.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Session handling of the functionally addressed targets.
    /// </summary>
    internal class FunctionalSessionHandler : SessionControl
    {
        /// <summary>
        /// Passes all arguments to SessionControl unchanged and stores nothing else.
        /// </summary>
        public FunctionalSessionHandler(ISessionRequestHandlerProvider provider, SessionTarget target, ushort testerAddress)
            : base(provider, target, testerAddress)
        {
        }
    }
}
