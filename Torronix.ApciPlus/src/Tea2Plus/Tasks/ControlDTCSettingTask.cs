/*
 * Stops or resumes the setting of DTCs in one node (or all nodes, functionally).
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;
using ControlDTCSetting = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ControlDTCSetting;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Supplies the ControlDTCSetting service to the ServiceTask base, sending a setting type and
    /// an optional control option record, and may let a node that lacks the service count as done.
    /// </summary>
    internal class ControlDTCSettingTask : ServiceTask
    {
        private readonly DTCSettingType settingType;
        /// <summary>
        /// Passed into the request as given, without being checked or copied.
        /// </summary>
        private readonly byte[] controlOptionRecord;
        /// <summary>
        /// When true, the three "not supported" negative answers below are treated as handled; any
        /// other negative answer still fails the task.
        /// </summary>
        private readonly bool acceptServiceNotSupported;

        /// <summary>
        /// Addressing comes from the AI, so physical or functional addressing is chosen by the
        /// caller.
        /// </summary>
        public ControlDTCSettingTask(IDiagnosticServices appLayer, AI ai, bool suppressPositiveResponse, DTCSettingType settingType, byte[] controlOptionRecord,
                                     bool acceptServiceNotSupported, int priority)
            : base(appLayer, ai.SA, ai.TA, ai.TAType, suppressPositiveResponse, priority)
        {
            this.settingType = settingType;
            this.controlOptionRecord = controlOptionRecord;
            this.acceptServiceNotSupported = acceptServiceNotSupported;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.ControlDTCSetting;
        }

        /// <summary>
        /// The setting type is sent as its byte value.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((IControlDTCSetting)service).Request(new ControlDTCSetting.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                DTCSettingType = (byte)settingType,
                ControlOptionRecord = controlOptionRecord
            });
        }

        /// <summary>
        /// A node that does not support the service counts as done when that is accepted.
        /// </summary>
        protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            // The code is taken from parameters.responseCode; the exception argument is not used.
            var nrc = (NegativeResponseCode)parameters.responseCode;
            // For example, a ServiceNotSupportedInActiveSession answer with
            // acceptServiceNotSupported true returns true, while any other code, or any code with
            // the flag false, returns false.
            return acceptServiceNotSupported &&
                   (nrc == NegativeResponseCode.ServiceNotSupported ||
                    nrc == NegativeResponseCode.ServiceNotSupportedInActiveSession ||
                    nrc == NegativeResponseCode.SubFunctionNotSuported);
        }
    }
}
