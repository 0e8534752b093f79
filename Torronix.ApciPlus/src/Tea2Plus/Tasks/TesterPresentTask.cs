/*
 * Sends tester present to one node or, functionally, to all of them.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using TesterPresent = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TesterPresent;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Adds no state of its own: GetService picks the TesterPresent service, and SendRequest sends
    /// one request carrying only the inherited AddressInfo and SuppressPositiveResponse, because
    /// tester present has no data.
    /// </summary>
    internal class TesterPresentTask : ServiceTask
    {
        /// <summary>
        /// Takes the application layer and the source address directly. The constructor below takes
        /// a provider and no source address; both pass everything on to the base unchanged.
        /// </summary>
        public TesterPresentTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, int priority)
            : base(appLayer, sa, ta, taType, suppressPositiveResponse, priority)
        {
        }

        public TesterPresentTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, int priority)
            : base(provider, ta, taType, suppressPositiveResponse, priority)
        {
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.TesterPresent;
        }

        /// <summary>
        /// The cast expects the service that GetService returned. With SuppressPositiveResponse
        /// set, a node that accepts the request sends no positive answer, so
        /// SingleEcuAwakeDetectTask passes false to get an answer it can test.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((ITesterPresent)service).Request(new TesterPresent.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse
            });
        }
    }
}
