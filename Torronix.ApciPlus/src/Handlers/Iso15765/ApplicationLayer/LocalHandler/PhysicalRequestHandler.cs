/*
 * Request handler of one physical target address of a coordinator. The address is the target of
 * the request it was created for, and it stays the same while later requests to that address reuse
 * the handler.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class PhysicalRequestHandler : RequestHandler
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(PhysicalRequestHandler));

        public PhysicalRequestHandler(MessageRequest request, IReceiver receiver, INetworkLayerProvider networkLayerProvider, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
            : base(log, request, receiver, networkLayerProvider, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded)
        {
            this.PhysicalAddress = request.AI.TA;
            this.name = string.Format("Physical 0x{0:X2}", this.PhysicalAddress);
        }

        public ushort PhysicalAddress { get; private set; }
    }
}
