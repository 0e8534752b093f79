/*
 * Ends a data transfer (ISO 14229 service 0x37); the node's answer data is kept.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using RequestTransferExit = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Runs the request transfer exit service as a ServiceTask. The base looks up the service via
    /// GetService, and SendRequest sends the task's address info, suppression flag and optional
    /// data. HandleConfirm keeps the data of the positive answer in ResponseData.
    /// </summary>
    internal class RequestTransferExitTask : ServiceTask
    {
        /// <summary>
        /// Optional record sent with the request; null when the shorter constructor is used.
        /// </summary>
        private readonly byte[] data;

        public RequestTransferExitTask(IApplicationLayerProvider provider, ushort ta, TAType taType, int priority)
            : this(provider, ta, taType, null, priority)
        {
        }

        /// <summary>
        /// False is passed for suppressing the positive response, so a physical request completes
        /// only on the node's answer.
        /// </summary>
        public RequestTransferExitTask(IApplicationLayerProvider provider, ushort ta, TAType taType, byte[] data, int priority)
            : base(provider, ta, taType, false, priority)
        {
            this.data = data;
        }

        /// <summary>
        /// Takes a fixed tester address sa instead of looking it up from a provider when sending.
        /// </summary>
        public RequestTransferExitTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, byte[] data, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.data = data;
        }

        /// <summary>
        /// Set by HandleConfirm; null until an answer of the expected type arrives.
        /// </summary>
        public byte[] ResponseData { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.RequestTransferExit;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((IRequestTransferExit)service).Request(new RequestTransferExit.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                Data = data
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as RequestTransferExit.ConfirmParams;
            // An answer of another type sets ResponseData to null, and the false result makes the
            // base fail the task.
            ResponseData = confirm?.Data;
            return confirm != null;
        }
    }
}
