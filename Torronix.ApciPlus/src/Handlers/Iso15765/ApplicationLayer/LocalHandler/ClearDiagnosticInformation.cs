/*
 * Clears stored fault information. The Request overloads hand the request parameters to the shared
 * service base, and Indication turns the network layer's reply into a positive or negative
 * confirmation, or into an error. The two constants given to the base are the values that
 * Indication reads back as si and ConfirmSI when it checks the first reply bytes.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class ClearDiagnosticInformation: Torronix.ApciPlus.Handlers.ApplicationLayerBase.ServiceBase<ClearDiagnosticInformation>,  IClearDiagnosticInformation
    {      
        private static readonly DoubleLog dlog = new DoubleLog(typeof(ClearDiagnosticInformation));

        //--------------
        // Constructor

        public ClearDiagnosticInformation(ICoordinator coordinator)
            : base(coordinator, 0x14, 0x54)
        {

        }
        //------------
        // Service.Request - start a service request interaction

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation.RequestParams param, TimingParameters timingParameters)
        {
            base.Request(param, timingParameters);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation.RequestParams param)
        {
            // The cast to a nullable TimingParameters selects the base overload that takes timing
            // parameters, here with none given.
            base.Request(param, (TimingParameters?)null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation.RequestParams request, System.Action beforeSendingRequest)
        {
            // Passes the callback on to the base without timing parameters.
            base.Request(request, null, beforeSendingRequest);
        }

        //---------------
        // Network service indication--

        internal override void Indication(
                MessageType messageType,                        // indicates extended addressing or mixed addressing
                AI ai,                                          // diagnostic instance
                byte[] messageData,                             // payload from link layer
                uint length,                                    // length of payload
                Result result,                                  // network result status
                uint timestamp)                                 // date stamp when it happened - for logging
        {
            // If there is a response, the service has completed
            if (result == Result.Ok)
            {
                // handle positive and negative indications
                BaseConfirmParams confirmParameter = null;
                // A reply whose first byte equals ConfirmSI is positive and carries no further
                // data, so ConfirmParams gets a null payload.
                if (messageData[0] == ConfirmSI)                // positive confirmation?
                {
                    confirmParameter = new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ClearDiagnosticInformation.ConfirmParams(ai, Torronix.ApciPlus.Communication.ApplicationLayerBase.Result.Positive, null);      
                }
                else if (messageData[0] == 0x7F
                      && messageData[1] == si)  // negative confirmation?
                {

                    // A negative reply is 0x7F followed by this service's si and then a response
                    // code; the whole reply goes to NegativeConfirmParams.
                    confirmParameter = new Torronix.ApciPlus.Communication.ApplicationLayerBase.NegativeConfirmParams(ai, messageData);
                }
                else                                            // unknown message data format
                {
                    // Any other first byte is a format error. The service is ended with an
                    // InternalError timeout and logged, and ConfirmService is skipped. The hex
                    // dump covers only the first length bytes.
                    CommunicationException ce = new CommunicationException(CommunicationProblem.MessageDataFormatError,
                        string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));
                    this.Timeout(TimeoutType.InternalError, ai, ce);
                    dlog.Both.Error(ce);
                    return;
                }
                // This is reached only for positive or negative replies.
                this.ConfirmService(confirmParameter);
            }
            else
            {
                // Any network result other than Ok ends the service with a NetworkLayerError
                // timeout instead of a confirmation.
                CommunicationException ce = new CommunicationException(CommunicationProblem.NetworkLayerError, string.Format("NetworkLayer returned result: {0}", result.ToString()));
                this.Timeout(TimeoutType.NetworkLayerError, ai, ce);
                dlog.Both.Error(ce);
            }
        }
    }
}
