/*
 * Specializes ReadDtcInformationTask so that the confirm of a DTC read is kept on the task, where
 * the caller can read it once execution ends.
 */
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Task for a Read DTC Service for Iso14229
    /// </summary>
    internal class ReadDtcTask : ReadDtcInformationTask
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="appLayer">The application layer used.</param>
        /// <param name="parameters">Parameters to initialize the task with.</param>
        /// <param name="priority">The priority for the task execution.</param>
        internal ReadDtcTask(IDiagnosticServices appLayer, ReadDTCInformation.RequestParams parameters, int priority)
            : base(appLayer, parameters, priority) { }

        /// <summary>
        /// Accepts a confirm of any type and always returns true.
        /// Iso14229Server.ReportDtcByStatusMask casts the stored value to the type it expects and
        /// throws if the cast fails.
        /// </summary>
        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            ConfirmParameters = parameters;
            return true;
        }

        /// <summary>
        /// Null until HandleConfirm runs; only the task itself can set it.
        /// </summary>
        public BaseConfirmParams ConfirmParameters { get; private set; }
    }
}
