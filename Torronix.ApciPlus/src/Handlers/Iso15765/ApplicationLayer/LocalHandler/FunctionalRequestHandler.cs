/*
 * Request handler of the functional channel of a coordinator. The session handling gets a second
 * one of its own, named after its use. MoveFunctionalSynchronization hands the functional
 * reservation this handler holds over to another functional handler.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class FunctionalRequestHandler : RequestHandler
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(FunctionalRequestHandler));

        public FunctionalRequestHandler(MessageRequest request, IReceiver receiver, INetworkLayerProvider networkLayerProvider, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
            : this(request, receiver, networkLayerProvider, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded, "Functional")
        {
        }

        public FunctionalRequestHandler(MessageRequest request, IReceiver receiver, INetworkLayerProvider networkLayerProvider, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded, string name)
            : base(log, request, receiver, networkLayerProvider, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded)
        {
            this.name = name;
        }

        /// <summary>
        /// The other handler now holds the functional reservation and releases it; this one no
        /// longer does.
        /// </summary>
        public void MoveFunctionalSynchronization(FunctionalRequestHandler other)
        {
            if (this.IHaveTheFunctionalSynchronisation)
            {
                this.IHaveTheFunctionalSynchronisation = false;
                other.IHaveTheFunctionalSynchronisation = true;
            }
        }
    }
}
