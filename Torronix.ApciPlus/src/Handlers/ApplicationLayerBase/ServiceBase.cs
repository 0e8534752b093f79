/*
 * Common part of the ISO 14229 / ISO 15031 services of the local handler. Request builds the
 * message from the request parameters, gets a request handler for its addressing from the
 * coordinator and starts it; the handler then reports to the service as its receiver. The send
 * result comes to the user through the ReqConfirm event, the server's response through the Confirm
 * event. A positive response is turned into confirm parameters by HandlePositiveIndication, a
 * negative response for this service into NegativeConfirmParams. A timeout, and a response that
 * cannot be understood, reach the user as a negative ReqConfirm whose exception says what
 * happened. Both events are raised while holding EventSync.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.ApplicationLayerBase
{
    internal abstract class ServiceBase<T> : IService, IReceiver
    {
        protected static readonly PrivateLog log = new PrivateLog(typeof(T));
        protected static readonly DoubleLog dlog = new DoubleLog(typeof(T));

        /// <summary>
        /// Service identifier of the request.
        /// </summary>
        protected readonly byte si;

        /// <summary>
        /// Guards the subscriptions of the events and the raising of them.
        /// </summary>
        protected readonly object EventSync = new object();

        private ReqConfirmDelegate reqConfirm;
        private ConfirmDelegate confirm;

        protected ServiceBase(ICoordinator coordinator, byte si, byte confirmSi)
        {
            this.Coordinator = coordinator;
            this.si = si;
            this.ConfirmSI = confirmSi;
        }

        internal ICoordinator Coordinator { get; set; }

        /// <summary>
        /// Service identifier of the positive response.
        /// </summary>
        protected byte ConfirmSI { get; private set; }

        public byte SI
        {
            get { return this.si; }
        }

        event ReqConfirmDelegate IServiceBase.ReqConfirm
        {
            add { lock (this.EventSync) { this.reqConfirm += value; } }
            remove { lock (this.EventSync) { this.reqConfirm -= value; } }
        }

        event ConfirmDelegate IServiceBase.Confirm
        {
            add { lock (this.EventSync) { this.confirm += value; } }
            remove { lock (this.EventSync) { this.confirm -= value; } }
        }

        public void Request(BaseRequestParams request, TimingParameters? timingParameters)
        {
            this.Request(request, timingParameters, null);
        }

        /// <summary>
        /// Throws the coordinator's exception when no request handler can be had for the
        /// addressing. The callback runs once the handler is ready, just before the request is
        /// sent. Without timing the coordinator's default timing is used.
        /// </summary>
        public void Request(BaseRequestParams request, TimingParameters? timingParameters, Action beforeSendingRequest)
        {
            using (log.DebugMethod())
            {
                byte[] data = request.GetMessage(this.si);
                MessageType messageType = request.AddressInfo.IsExtensionUsed ? MessageType.RemoteDiagnostics : MessageType.Diagnostics;
                var messageRequest = new MessageRequest(messageType, request.AddressInfo, data, (uint)data.Length, request.SuppressPositiveResponse, timingParameters ?? this.Coordinator.DefaultTiming);

                Exception exception;
                RequestHandler handler = this.Coordinator.GetRequestHandler(messageRequest, this, out exception, true);
                if (handler == null)
                {
                    throw exception;
                }

                beforeSendingRequest?.Invoke();

                // A link control request tells the handler its type, so a baud rate transition
                // gets the pause it needs.
                var linkControl = request as Communication.Iso14229.ApplicationLayer.LinkControl.RequestParams;
                handler.StartRequest(linkControl != null ? (LinkControlType?)linkControl.LinkControlType : null);
            }
        }

        /// <summary>
        /// Turns the server's response into a positive confirm, a negative confirm, or a timeout
        /// for a response that cannot be understood.
        /// </summary>
        internal virtual void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (result != Result.Ok)
            {
                var networkLayerException = new CommunicationException(CommunicationProblem.NetworkLayerError, string.Format("NetworkLayer returned result: {0}", result));
                this.Timeout(TimeoutType.NetworkLayerError, ai, networkLayerException);
                dlog.Both.Error(networkLayerException);
                return;
            }

            if (messageData[0] == this.ConfirmSI)
            {
                BaseConfirmParams confirmParams;
                try
                {
                    confirmParams = this.HandlePositiveIndication(messageType, ai, messageData, length, result, timestamp);
                }
                catch (Exception e)
                {
                    this.Timeout(TimeoutType.MessageDataFormatError, ai, e);
                    return;
                }

                confirmParams.AddressInfo = ai;
                this.ConfirmService(confirmParams);
            }
            else if (length >= 3 && messageData[0] == 0x7F && messageData[1] == this.si)
            {
                this.ConfirmService(new NegativeConfirmParams(ai, messageData));
            }
            else
            {
                var formatException = new CommunicationException(CommunicationProblem.MessageDataFormatError, string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));
                this.Timeout(TimeoutType.MessageDataFormatError, ai, formatException);
                dlog.Both.Error(formatException);
            }
        }

        /// <summary>
        /// Confirm parameters of a positive response; services with response parameters read
        /// them here.
        /// </summary>
        internal virtual BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new BaseConfirmParams(ai, messageData[0], Communication.ApplicationLayerBase.Result.Positive, length > 1 ? (byte?)messageData[1] : null);
        }

        /// <summary>
        /// Reports whether the request was sent.
        /// </summary>
        internal virtual void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            if (result == Result.Ok)
            {
                this.RequestConfirm(new ReqConfirmParams(ai, this.si, Communication.ApplicationLayerBase.Result.Positive));
            }
            else
            {
                this.RequestConfirm(new ReqConfirmParams(ai, this.si, Communication.ApplicationLayerBase.Result.Negative, this.LogError(Iso15765NetworkLayerPrimitive.Confirm, result, ai, exception)));
            }
        }

        internal virtual void IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp)
        {
        }

        internal virtual void Timeout(TimeoutType reason, AI ai, Exception exception)
        {
            this.RequestConfirm(new ReqConfirmParams(ai, this.si, Communication.ApplicationLayerBase.Result.Negative, new CommunicationTimeoutException(reason, ai, exception)));
        }

        protected void ConfirmService(BaseConfirmParams parameters)
        {
            lock (this.EventSync)
            {
                this.confirm?.Invoke(parameters);
            }
        }

        protected void RequestConfirm(ReqConfirmParams parameters)
        {
            lock (this.EventSync)
            {
                this.reqConfirm?.Invoke(parameters);
            }
        }

        /// <summary>
        /// Logs a failed network layer primitive and returns the exception that describes it.
        /// </summary>
        protected Exception LogError(Iso15765NetworkLayerPrimitive primitive, Result result, AI ai, Exception exception)
        {
            var problem = primitive == Iso15765NetworkLayerPrimitive.Confirm ? CommunicationProblem.SendError : CommunicationProblem.NetworkLayerError;
            string message = string.Format("NetworkLayer {0} for {1} returned result: {2}", primitive, ai, result);
            if (exception != null)
            {
                message += string.Format(" ({0})", exception.Message);
            }

            return dlog.Both.Error(new CommunicationException(problem, message));
        }

        /// <summary>
        /// The target has left its extended session (or was reset): the session and security
        /// managers forget it.
        /// </summary>
        protected void ResetSessionAndSecurityManagers(AI ai)
        {
            var provider = this.Coordinator as ISessionRequestHandlerProvider;
            provider?.LeavingExtendedSession(new SessionTarget(ai.TA, ai.TAType));
        }

        void IReceiver.Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            this.Indication(messageType, ai, messageData, length, result, timestamp);
        }

        void IReceiver.Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            this.Confirm(messageType, ai, result, timestamp, exception);
        }

        void IReceiver.IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            this.IndicationFF(messageType, ai, length, timestamp);
        }

        void IReceiver.Timeout(TimeoutType reason, AI ai, Exception exception)
        {
            this.Timeout(reason, ai, exception);
        }
    }
}
