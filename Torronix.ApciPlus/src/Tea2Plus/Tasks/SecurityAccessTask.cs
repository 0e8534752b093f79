/*
 * One step of security access: an odd security access type asks the node for a seed, the even
 * type that follows sends the key computed from it.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using SecurityAccess = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Sends one security access request with the given type byte and request data through the
    /// application layer's security access service, and keeps the seed of the positive answer in
    /// Seed. The positive response is never suppressed, so a physical request waits for the node's
    /// answer. SecurityTask creates one of these for the seed request and, when the seed is not all
    /// zero, another for the key.
    /// </summary>
    internal class SecurityAccessTask : ServiceTask
    {
        private readonly byte securityAccessType;
        /// <summary>
        /// SecurityTask passes the access data record here for the seed request and the computed
        /// key for the key request.
        /// </summary>
        private readonly byte[] requestData;

        public SecurityAccessTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, byte securityAccessType, byte[] requestData, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.securityAccessType = securityAccessType;
            this.requestData = requestData;
        }

        /// <summary>
        /// The tester address and application layer come from the provider when the request is
        /// sent.
        /// </summary>
        public SecurityAccessTask(IApplicationLayerProvider provider, ushort ta, TAType taType, byte securityAccessType, byte[] requestData, int priority)
            : base(provider, ta, taType, false, priority)
        {
            this.securityAccessType = securityAccessType;
            this.requestData = requestData;
        }

        /// <summary>
        /// The seed the node answered a seed request with.
        /// </summary>
        public byte[] Seed { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.SecurityAccess;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((ISecurityAccess)service).Request(new SecurityAccess.RequestParams
            {
                AddressInfo = AddressInfo,
                SecurityAccessType = securityAccessType,
                RequestData = requestData
            });
        }

        /// <summary>
        /// Returning false for an answer of another type makes the base fail the task with an
        /// unexpected answer error.
        /// </summary>
        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as SecurityAccess.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            // Also overwritten by the answer to a key request. SecurityTask treats a null or
            // all-zero seed as an open level and sends no key.
            Seed = confirm.SecuritySeed;
            return true;
        }
    }
}
