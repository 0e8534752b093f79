/*
 * Switches the transmission and reception of normal or network management messages of one node
 * (or all nodes, functionally) on or off.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;
using CommunicationControl = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Supplies the CommunicationControl service to the ServiceTask base, builds its request from a
    /// sub-function and a communication type, and may let a node that lacks the service count as
    /// done.
    /// </summary>
    internal class CommunicationControlTask : ServiceTask
    {
        private readonly CommunicationControlSubFunction controlType;
        private readonly CommunicationTypeParameter communicationType;
        /// <summary>
        /// When true, the negative answers ServiceNotSupported, ServiceNotSupportedInActiveSession
        /// and SubFunctionNotSuported are treated as handled; when false, no negative answer is.
        /// </summary>
        private readonly bool acceptServiceNotSupported;

        /// <summary>
        /// Source address, target address and addressing type are all taken from the AI, so
        /// physical or functional addressing is chosen by the caller's AI.
        /// </summary>
        public CommunicationControlTask(IDiagnosticServices appLayer, AI ai, CommunicationControlSubFunction controlType, CommunicationTypeParameter communicationType,
                                        bool suppressPositiveResponse, bool acceptServiceNotSupported, int priority)
            : base(appLayer, ai.SA, ai.TA, ai.TAType, suppressPositiveResponse, priority)
        {
            this.controlType = controlType;
            this.communicationType = communicationType;
            this.acceptServiceNotSupported = acceptServiceNotSupported;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.CommunicationControl;
        }

        /// <summary>
        /// The request carries the caller's suppression flag, so a node may send no positive
        /// answer.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((ICommunicationControl)service).Request(new CommunicationControl.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                ControlType = controlType,
                CommunicationType = communicationType
            });
        }

        /// <summary>
        /// A node that does not support the service counts as done when that is accepted.
        /// </summary>
        protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            // The code is read from parameters.responseCode, not from the exception argument.
            var nrc = (NegativeResponseCode)parameters.responseCode;
            // Returning false lets the negative answer fail the task. For example, with
            // acceptServiceNotSupported false every code gives false, and with it true only the
            // three listed codes give true.
            return acceptServiceNotSupported &&
                   (nrc == NegativeResponseCode.ServiceNotSupported ||
                    nrc == NegativeResponseCode.ServiceNotSupportedInActiveSession ||
                    nrc == NegativeResponseCode.SubFunctionNotSuported);
        }
    }
}
