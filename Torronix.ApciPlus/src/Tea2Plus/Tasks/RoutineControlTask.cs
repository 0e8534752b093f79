/*
 * Starts, stops or asks for the results of a routine in one node (or all nodes, functionally) and
 * keeps the routine status record of the answer: byte 0 tells how the routine is implemented,
 * byte 1 its execution status, and the bytes after them are the routine's output. A request for
 * results can poll: while the node answers "busy, repeat request" the request is sent again
 * every poll interval until the timeout or until retrying is stopped. Security access can be left
 * while waiting and entered again before the next request.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;
using RoutineControl = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class RoutineControlTask : ServiceTask
    {
        public readonly RoutineControlType routineControlType;
        private readonly ushort routineIdentifier;
        private readonly byte[] inData;
        private readonly int timeoutMs;
        private readonly int pollIntervalMs;
        private readonly Stopwatch retryStopwatch = new Stopwatch();
        private BusyRepeatRequestHandler busyRepeatRequestHandler;
        private Iso14229NegativeResponseException pendingRetry;
        private bool isRetryStopped;

        public RoutineControlTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, RoutineControlType routineControlType,
                                  ushort routineIdentifier, byte[] inData, int priority)
            : this(appLayer, sa, ta, taType, routineControlType, routineIdentifier, inData, 0, 0, priority)
        {
        }

        /// <summary>
        /// A request that is repeated every pollIntervalMs while the node is busy, for at most
        /// timeoutMs.
        /// </summary>
        public RoutineControlTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, RoutineControlType routineControlType,
                                  ushort routineIdentifier, byte[] inData, int timeoutMs, int pollIntervalMs, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.routineControlType = routineControlType;
            this.routineIdentifier = routineIdentifier;
            this.inData = inData;
            this.timeoutMs = timeoutMs;
            this.pollIntervalMs = pollIntervalMs;
            MinimumStatusRecordLength = 2;
        }

        /// <summary>
        /// A request over the provider's application layer (looked up when it is sent).
        /// </summary>
        public RoutineControlTask(IApplicationLayerProvider provider, ushort ta, TAType taType, RoutineControlType routineControlType,
                                  ushort routineIdentifier, byte[] inData, int priority)
            : base(provider, ta, taType, false, priority)
        {
            this.routineControlType = routineControlType;
            this.routineIdentifier = routineIdentifier;
            this.inData = inData;
            MinimumStatusRecordLength = 2;
        }

        public ushort RoutineIdentifier => routineIdentifier;

        /// <summary>
        /// How long the node may answer "response pending" (NRC 0x78) before the request times
        /// out; 0 keeps the application layer's default.
        /// </summary>
        public uint Nrc78TimeoutMs { get; set; }

        /// <summary>
        /// The shortest routine status record accepted; a shorter one makes the task fail.
        /// </summary>
        public int MinimumStatusRecordLength { get; set; }

        public byte[] RoutineStatusRecord { get; private set; }

        /// <summary>
        /// The routine's output: the status record after the implementation and status bytes.
        /// </summary>
        public byte[] OutData => RoutineStatusRecord == null ? new byte[0] : RoutineStatusRecord.Skip(2).ToArray();

        public RoutineImplementationMethod ImplementationMethod => (RoutineImplementationMethod)RoutineStatusRecord[0];

        public TestExecutionStatus ExecutionStatus => (TestExecutionStatus)RoutineStatusRecord[1];

        /// <summary>
        /// Leaves security access of node while waiting to repeat a busy request, and enters it
        /// again before the request is sent.
        /// </summary>
        public void LeaveEnterSecurityAtBusyRepeatRequest(Tea2PlusNode node, byte accessLevel, ISecurityData securityData, Fingerprint fingerprint)
        {
            busyRepeatRequestHandler = new BusyRepeatRequestHandler(this, node, accessLevel, securityData, fingerprint);
        }

        /// <summary>
        /// No more repetitions: a request waiting to be repeated ends with the busy answer it got.
        /// </summary>
        public void StopRetrying()
        {
            Iso14229NegativeResponseException stopped;
            lock (Lock)
            {
                isRetryStopped = true;
                stopped = pendingRetry;
                pendingRetry = null;
            }

            if (stopped != null)
            {
                Complete(stopped);
            }
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.RoutineControl;
        }

        protected override void SendRequest(IServiceBase service)
        {
            if (!retryStopwatch.IsRunning)
            {
                retryStopwatch.Start();
            }

            var request = new RoutineControl.RequestParams
            {
                AddressInfo = AddressInfo,
                routineControlType = routineControlType,
                routineIdentifier = routineIdentifier,
                routineControlOptionalRecord = inData
            };
            if (Nrc78TimeoutMs > 0)
            {
                ((IRoutineControl)service).Request(request, null, new TimingParameters(true) { Nrc78Timeout = Nrc78TimeoutMs });
            }
            else
            {
                ((IRoutineControl)service).Request(request);
            }
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as RoutineControl.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            RoutineStatusRecord = confirm.routineStatusRecord;
            int length = RoutineStatusRecord == null ? 0 : RoutineStatusRecord.Length;
            if (length < MinimumStatusRecordLength)
            {
                throw new RoutineStatusRecordLengthException(routineControlType, routineIdentifier, (ushort)MinimumStatusRecordLength, (ushort)length);
            }

            return true;
        }

        /// <summary>
        /// A busy answer is repeated after the poll interval while the timeout allows and retrying
        /// was not stopped; the task waits meanwhile. Any other answer ends the task.
        /// </summary>
        protected override void HandleUnhandledNegativeConfirm(Iso14229NegativeResponseException exception)
        {
            lock (Lock)
            {
                bool repeat = exception.Nrc == (byte)NegativeResponseCode.BusyRepeatRequest && pollIntervalMs > 0 &&
                              !isRetryStopped && retryStopwatch.ElapsedMilliseconds + pollIntervalMs <= timeoutMs;
                if (repeat)
                {
                    pendingRetry = exception;
                    System.Threading.Tasks.Task.Run(() => RepeatAfterPollInterval(exception));
                    return;
                }
            }

            base.HandleUnhandledNegativeConfirm(exception);
        }

        private void RepeatAfterPollInterval(Iso14229NegativeResponseException exception)
        {
            try
            {
                busyRepeatRequestHandler?.LeaveSecurity();
                Thread.Sleep(pollIntervalMs);
                lock (Lock)
                {
                    if (pendingRetry != exception)
                    {
                        return;
                    }

                    pendingRetry = null;
                }

                if (busyRepeatRequestHandler != null && busyRepeatRequestHandler.HasLeftSecurity)
                {
                    busyRepeatRequestHandler.EnterSecurity();
                }

                ResendRequest();
            }
            catch (Exception e)
            {
                Complete(e);
            }
        }
    }
}
