/*
 * Builds a finalize request for a product and device, adding the stored session id to the dynamic
 * request object the base type supplies.
 */
using Newtonsoft.Json;
using Torronix.Apis.Domain;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal class FinalizeRequest : Request
    {
        #region Fields

        private readonly string sessionId;

        #endregion

        #region Constructors

        public FinalizeRequest(string sessionId, Domain.Products.Product product, string deviceId) : base(product, deviceId)
        {
            this.sessionId = sessionId;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Sets a sessionId member on the dynamic object; the value is not checked, so a null
        /// session id is written as is.
        /// </summary>
        protected override void BuildRequest(dynamic request)
        {
            request.sessionId = sessionId;
        }

        #endregion
    }
}
