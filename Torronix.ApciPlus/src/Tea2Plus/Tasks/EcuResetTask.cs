/*
 * Resets one node (or all nodes, functionally). With maximum reset times given, the node may
 * answer "response pending" for as long as the kind of reset takes.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ECUReset = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ECUReset;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class EcuResetTask : ServiceTask
    {
        private readonly byte resetType;
        private readonly MaximumResetTimes maximumResetTimes;

        /// <summary>
        /// This overload passes null reset times, so SendRequest uses the application layer's own
        /// timing.
        /// </summary>
        public EcuResetTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, byte resetType, int priority)
            : this(appLayer, sa, ta, taType, suppressPositiveResponse, resetType, null, priority)
        {
        }

        public EcuResetTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, byte resetType, MaximumResetTimes maximumResetTimes, int priority)
            : base(appLayer, sa, ta, taType, suppressPositiveResponse, priority)
        {
            this.resetType = resetType;
            this.maximumResetTimes = maximumResetTimes;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.EcuReset;
        }

        protected override void SendRequest(IServiceBase service)
        {
            var request = new ECUReset.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                ResetType = resetType
            };
            if (maximumResetTimes == null)
            {
                ((IEcuReset)service).Request(request);
            }
            else
            {
                // With reset times given, the response-pending timeout depends on the reset type.
                // A key-off-on reset gets MaximumKeyOffOnResetTime. Every other reset type byte,
                // hard, soft or any other value, gets MaximumHardResetTime.
                TimingParameters timing = AppLayer.GetTiming();
                timing.Nrc78Timeout = resetType == (byte)ECUResetSubfunction.KeyOffOnReset
                                          ? maximumResetTimes.MaximumKeyOffOnResetTime
                                          : maximumResetTimes.MaximumHardResetTime;
                ((IEcuReset)service).Request(request, null, timing);
            }
        }
    }
}
