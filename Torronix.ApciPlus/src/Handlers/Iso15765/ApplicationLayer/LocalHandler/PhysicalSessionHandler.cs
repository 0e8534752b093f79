/*
 * Adds no behaviour of its own: the constructor hands the provider, target and tester address
 * unchanged to SessionControl, so everything it does is inherited.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Session handling of one physically addressed target.
    /// </summary>
    internal class PhysicalSessionHandler : SessionControl
    {
        public PhysicalSessionHandler(ISessionRequestHandlerProvider provider, SessionTarget target, ushort testerAddress)
            : base(provider, target, testerAddress)
        {
        }
    }
}
