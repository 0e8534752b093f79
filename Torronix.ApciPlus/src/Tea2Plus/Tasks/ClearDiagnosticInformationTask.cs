/*
 * Clears the diagnostic information (DTCs) of a group in one node or, functionally, in all nodes.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ClearDiagnosticInformation = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Supplies the ClearDiagnosticInformation service to the ServiceTask base and builds its
    /// request from one Dtc group; its constructor always passes false for positive-response
    /// suppression.
    /// </summary>
    internal class ClearDiagnosticInformationTask : ServiceTask
    {
        private readonly Dtc groupOfDtc;

        /// <summary>
        /// The source and target addresses and the addressing type go straight to the base; the
        /// group is kept and used only when the request is built.
        /// </summary>
        public ClearDiagnosticInformationTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, Dtc groupOfDtc, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.groupOfDtc = groupOfDtc;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.ClearDiagnosticInformation;
        }

        /// <summary>
        /// The three group bytes of the request are filled from groupOfDtc's HighByte, MiddleByte
        /// and FailureTypeByte, in that order.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((IClearDiagnosticInformation)service).Request(new ClearDiagnosticInformation.RequestParams
            {
                AddressInfo = AddressInfo,
                GroupOfDTCHighByte = groupOfDtc.HighByte,
                GroupOfDTCMiddleByte = groupOfDtc.MiddleByte,
                GroupOfDTCLowByte = groupOfDtc.FailureTypeByte
            });
        }
    }
}
