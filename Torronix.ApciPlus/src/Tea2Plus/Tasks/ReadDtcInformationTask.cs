/*
 * Runs one ReadDTCInformation request, whose parameters carry the addressing and the report type.
 * Subclasses take the answers.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ReadDTCInformation = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ReadDtcInformationTask : ServiceTask
    {
        /// <summary>
        /// SendRequest sends this same object, so the caller's later changes to it reach the
        /// request but not the SA, TA and TAType given to the base.
        /// </summary>
        private readonly ReadDTCInformation.RequestParams parameters;

        /// <summary>
        /// parameters and its AddressInfo must not be null, since both are dereferenced in the base
        /// constructor call before the body runs.
        /// </summary>
        internal ReadDtcInformationTask(IDiagnosticServices appLayer, ReadDTCInformation.RequestParams parameters, int priority)
            : base(appLayer, parameters.AddressInfo.SA, parameters.AddressInfo.TA, parameters.AddressInfo.TAType, parameters.SuppressPositiveResponse, priority)
        {
            this.parameters = parameters;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.ReadDTCInformation;
        }

        /// <summary>
        /// The report type and its sub-parameters come only from the stored parameters; nothing is
        /// added here.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((IReadDTCInformation)service).Request(parameters);
        }
    }
}
