/*
 * Base of the tasks that run one ISO 14229 service: Execute sends the request, then the task waits
 * (Busy) for the answers the service reports. A positive answer from the target goes to
 * HandleConfirm and a negative one, with the exception that describes it, to HandleNegativeConfirm;
 * a physical request is done with the first answer it accepts. A functional request collects the
 * answers of every node and is done when the P2 time is over. A physical request refused
 * because its channel still serves another request, or because another node's request is still on its way to
 * the network layer, is sent again shortly after; one that could not be sent
 * otherwise or got no answer fails with the exception the service reports. The addressing comes either as
 * application layer and tester address, or from a provider whose application layer is looked up
 * when the request is sent (so a switch to DoIP reaches tasks that were built before it).
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal abstract class ServiceTask : Task
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(ServiceTask));

        /// <summary>
        /// How long a request refused by a busy channel waits before it is sent again.
        /// </summary>
        private const int ChannelBusyRetryMs = 5;

        private readonly IDiagnosticServices appLayer;
        private readonly IApplicationLayerProvider provider;
        private readonly ushort sa;
        protected readonly ushort ta;
        private readonly TAType taType;
        private IServiceBase subscribedService;
        private bool isRequestPending = true;
        private bool isResendAsked;

        protected ServiceTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, int priority)
            : base(priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.ta = ta;
            this.taType = taType;
            SuppressPositiveResponse = suppressPositiveResponse;
            ProgressTracker = new BinaryProgressTracker();
        }

        protected ServiceTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, int priority)
            : base(priority)
        {
            this.provider = provider;
            this.ta = ta;
            this.taType = taType;
            SuppressPositiveResponse = suppressPositiveResponse;
            ProgressTracker = new BinaryProgressTracker();
        }

        public IDiagnosticServices AppLayer => provider != null ? provider.ApplicationLayer : appLayer;

        public ushort SA => provider != null ? provider.TesterAddress : sa;

        public ushort TA => ta;

        public TAType TAType => taType;

        public bool SuppressPositiveResponse { get; }

        protected AI AddressInfo => new AI(SA, ta, taType);

        /// <summary>
        /// The service of the application layer that runs the request.
        /// </summary>
        protected abstract IServiceBase GetService(IDiagnosticServices services);

        /// <summary>
        /// Sends the request through the service.
        /// </summary>
        protected abstract void SendRequest(IServiceBase service);

        public override void Execute()
        {
            lock (Lock)
            {
                if (!isRequestPending || IsDone())
                {
                    return;
                }

                isRequestPending = false;
                Set(TaskState.Busy);
                IServiceBase service = GetService(AppLayer);
                Subscribe(service);
                try
                {
                    SendRequest(service);
                }
                catch (Exception e) when (taType == TAType.Physical && (e is Handlers.Iso15765.ApplicationLayer.LocalHandler.CommunicationChannelBusyException || e is Handlers.Iso15765.ApplicationLayer.LocalHandler.CommunicationChannelAccessRefusedException))
                {
                    // The node's channel still serves another command's request (e.g. a monitoring read), or the
                    // network layer has not yet been handed another node's request: this one waits and is sent again.
                    Unsubscribe();
                    System.Threading.Tasks.Task.Delay(ChannelBusyRetryMs).ContinueWith(t => { if (!IsDone()) ResendRequest(); });
                }
                catch (Exception e)
                {
                    Unsubscribe();
                    Set(log.Both.Error(e));
                }
            }
        }

        /// <summary>
        /// Has the request sent again the next time the task is executed.
        /// </summary>
        protected void ResendRequest()
        {
            lock (Lock)
            {
                isRequestPending = true;
                isResendAsked = true;
                Set(TaskState.Idle);
            }

            WakeUp();
        }

        /// <summary>
        /// Takes a positive answer; false makes the task fail.
        /// </summary>
        protected virtual bool HandleConfirm(BaseConfirmParams parameters)
        {
            return true;
        }

        /// <summary>
        /// Takes a negative answer; true when it is handled, otherwise a physical request fails
        /// with the exception and a functional one goes on waiting for the other nodes.
        /// </summary>
        protected virtual bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            return false;
        }

        /// <summary>
        /// Called when a physical request got a negative answer it did not handle; the default
        /// fails the task.
        /// </summary>
        protected virtual void HandleUnhandledNegativeConfirm(Iso14229NegativeResponseException exception)
        {
            Complete(exception);
        }

        private void Subscribe(IServiceBase service)
        {
            Unsubscribe();
            subscribedService = service;
            service.Confirm += OnConfirm;
            service.ReqConfirm += OnReqConfirm;
        }

        private void Unsubscribe()
        {
            if (subscribedService != null)
            {
                subscribedService.Confirm -= OnConfirm;
                subscribedService.ReqConfirm -= OnReqConfirm;
                subscribedService = null;
            }
        }

        private bool IsAnswerToThis(AI ai)
        {
            return ai.TA == SA && (taType == TAType.Functional || ai.SA == ta);
        }

        private bool IsRequestOfThis(AI ai)
        {
            return ai.SA == SA && ai.TA == ta;
        }

        private void OnConfirm(BaseConfirmParams parameters)
        {
            if (!IsAnswerToThis(parameters.AddressInfo) || IsDone() || State != TaskState.Busy)
            {
                return;
            }

            try
            {
                isResendAsked = false;
                var negative = parameters as NegativeConfirmParams;
                if (negative != null)
                {
                    var exception = new Iso14229NegativeResponseException(negative);
                    if (HandleNegativeConfirm(negative, exception))
                    {
                        CompleteIfPhysical();
                    }
                    else if (taType == TAType.Physical)
                    {
                        HandleUnhandledNegativeConfirm(exception);
                    }

                    return;
                }

                if (HandleConfirm(parameters))
                {
                    CompleteIfPhysical();
                }
                else
                {
                    Complete(log.Both.Error(new Exception(string.Format("Unexpected answer to service {0:X2} from {1:X}.", parameters.SI, parameters.AddressInfo.SA))));
                }
            }
            catch (Exception e)
            {
                Complete(log.Both.Error(e));
            }
        }

        private void OnReqConfirm(ReqConfirmParams parameters)
        {
            if (!IsRequestOfThis(parameters.AddressInfo) || IsDone() || State != TaskState.Busy)
            {
                return;
            }

            if (parameters.Result == Result.Positive)
            {
                if (SuppressPositiveResponse && taType == TAType.Physical)
                {
                    Complete(null);
                }

                return;
            }

            var timeout = parameters.Exception as CommunicationTimeoutException;
            if (taType == TAType.Functional && timeout != null &&
                (timeout.TimeoutType == TimeoutType.P2Timeout || timeout.TimeoutType == TimeoutType.OkToSendNextMessage))
            {
                Complete(null);
            }
            else
            {
                Complete(parameters.Exception ?? new Exception(string.Format("Request to {0:X} was not confirmed.", ta)));
            }
        }

        private void CompleteIfPhysical()
        {
            // A handler that asked for the request to be sent again keeps the task going, also when the
            // request has been sent again meanwhile.
            if (taType == TAType.Physical && !isResendAsked)
            {
                Complete(null);
            }
        }

        /// <summary>
        /// Ends the task: completed without exception, failed with it.
        /// </summary>
        protected void Complete(Exception exception)
        {
            lock (Lock)
            {
                if (IsDone())
                {
                    return;
                }

                Unsubscribe();
                if (exception == null)
                {
                    Set(TaskState.Completed);
                }
                else
                {
                    Set(exception);
                }
            }

            WakeUp();
        }

        public override void Dispose()
        {
            Unsubscribe();
            base.Dispose();
        }

        protected override string LocalToString(int nestingLevel)
        {
            return string.Format("{0} {1:X}->{2:X} ({3})", GetType().Name, SA, ta, State);
        }

        /// <summary>
        /// The baudrate identifier of ISO 14229 link control for a bus speed in bit/s.
        /// </summary>
        public static BaudrateIdentifier Translate(uint busSpeed)
        {
            switch (busSpeed)
            {
                case 9600:
                    return BaudrateIdentifier.PC9600;
                case 19200:
                    return BaudrateIdentifier.PC19200;
                case 38400:
                    return BaudrateIdentifier.PC38400;
                case 57600:
                    return BaudrateIdentifier.PC57600;
                case 115200:
                    return BaudrateIdentifier.PC115200;
                case 125000:
                    return BaudrateIdentifier.CAN125000;
                case 250000:
                    return BaudrateIdentifier.CAN250000;
                case 500000:
                    return BaudrateIdentifier.CAN500000;
                case 1000000:
                    return BaudrateIdentifier.CAN1000000;
                default:
                    throw new ArgumentOutOfRangeException(nameof(busSpeed), busSpeed, "No baudrate identifier for this bus speed.");
            }
        }
    }
}
