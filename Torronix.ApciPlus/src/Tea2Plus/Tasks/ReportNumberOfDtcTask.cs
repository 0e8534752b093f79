/*
 * Asks one node (or all nodes, functionally) how many DTCs match a status mask. Each answer is
 * handed to the feedback, when there is one; Result is the count of the last answer.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ReadDTCInformation = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Receives the DTC count answered by the node at ai.SA.
    /// </summary>
    internal delegate void FeedbackDelegate(AI ai, NumberOfDtcResult result);

    internal class ReportNumberOfDtcTask : ReadDtcInformationTask
    {
        private readonly FeedbackDelegate feedback;

        internal ReportNumberOfDtcTask(IDiagnosticServices appLayer, ReadDTCInformation.RequestParams parameters, int priority)
            : this(appLayer, parameters, null, priority)
        {
        }

        internal ReportNumberOfDtcTask(IDiagnosticServices appLayer, ReadDTCInformation.RequestParams parameters, FeedbackDelegate feedback, int priority)
            : base(appLayer, parameters, priority)
        {
            this.feedback = feedback;
        }

        public NumberOfDtcResult Result { get; private set; }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as ReadDTCInformation.NumberOfDTCConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            var result = new NumberOfDtcResult
            {
                DtcStatusAvailabilityMask = confirm.DTCStatusAvailabilityMask,
                DtcFormatIdentifier = confirm.DTCFormatIdentifier,
                DtcCount = confirm.DTCCount
            };
            Result = result;
            feedback?.Invoke(confirm.AddressInfo, result);
            return true;
        }
    }
}
