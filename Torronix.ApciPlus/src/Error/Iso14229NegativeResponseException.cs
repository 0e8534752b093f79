/*
 * Reports a negative response (0x7F) of a node to an ISO 14229 request. Nrc is the response code,
 * SI the rejected service and AddressInfo the addressing of the answer. The negative responses of
 * several nodes are gathered in Iso14229NegativeResponseExceptions.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using System.Collections.Generic;
    using Torronix.ApciPlus.Communication.ApplicationLayerBase;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
    using Torronix.ApciPlus.Utilities;

    /// <summary>
    /// Exception for a negative response to an ISO 14229 request
    /// </summary>
    public class Iso14229NegativeResponseException : Exception {
        internal Iso14229NegativeResponseException(NegativeConfirmParams confirm)
            : base(CreateMessage(confirm)) {
            Nrc = confirm.responseCode;
            SI = confirm.SI;
            AddressInfo = confirm.AddressInfo;
        }

        private static string CreateMessage(NegativeConfirmParams confirm) {
            return string.Format("Negative response {0:X2} ({1}) to service {2:X2} from {3:X}",
                confirm.responseCode, (NegativeResponseCode)confirm.responseCode, confirm.SI, confirm.AddressInfo.SA);
        }

        public byte Nrc {
            get;
            private set;
        }

        public byte SI {
            get;
            private set;
        }

        public AI AddressInfo {
            get;
            private set;
        }
    }

    /// <summary>
    /// The negative responses of the nodes to one request
    /// </summary>
    public class Iso14229NegativeResponseExceptions : List<Iso14229NegativeResponseException> {
    }
}
