/*
 * Clears all faults (DTC group FFFFFF) of every node with one functional ClearDiagnosticInformation
 * request; each node that answers gets a result, with the negative response of a node that
 * refuses.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    /// Unlike Tea2PlusFaultClearing, no node list is kept. One functional request goes out, and the
    /// nested task turns each response into a result.
    /// </summary>
    public class Tea2PlusVehicleFaultClearing : IVehicleFaultClearing
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus vehicle fault clearing");

        public Tea2PlusVehicleFaultClearing()
        {
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IFaultFilter Filter { get; set; }

        public event VehicleFaultClearingAsyncCompletedEvent AsyncOpCompleted;

        public event VehicleFaultClearingProgressChangedEvent ProgressChanged;

        public IFaultClearingResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new VehicleFaultClearingAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IFaultClearingResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            // The target is the connection's broadcast address, looked up through
            // ConnectionToAddress<BroadcastAddress>. The source is the tester address.
            var task = new FunctionalClearTask(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection),
                                               ConnectionToAddress<BroadcastAddress>.Instance.Get(connection), Priority);
            CommandTasks.Run(task);
            // Progress is reported once, at 100, after the whole request finishes, not per
            // answering node. If the task throws, neither progress nor results are produced.
            ProgressChanged?.Invoke(this, new VehicleFaultClearingProgressChangedArgs(100, userState));
            // There is one result per response received. A node that does not answer has no entry,
            // no answers give empty results, and two responses from one address give two entries.
            return new FaultClearingResults(task.Results);
        }

        /// <summary>
        /// The functional clear, keeping a result for every node that answers.
        /// </summary>
        private sealed class FunctionalClearTask : ClearDiagnosticInformationTask
        {
            public FunctionalClearTask(IDiagnosticServices appLayer, ushort sa, ushort ta, int priority)
                : base(appLayer, sa, ta, TAType.Functional, Tea2PlusFaultClearing.AllGroups, priority)
            {
            }

            public List<FaultClearingResult> Results { get; } = new List<FaultClearingResult>();

            /// <summary>
            /// A positive response from any node becomes a result with no error.
            /// </summary>
            protected override bool HandleConfirm(BaseConfirmParams parameters)
            {
                Add(parameters, null);
                return true;
            }

            /// <summary>
            /// A refusal becomes a result that carries its negative response through CreateResult.
            /// </summary>
            protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
            {
                Add(parameters, exception);
                return true;
            }

            private void Add(PrimitiveParams parameters, Exception error)
            {
                // Results is a plain List, so adding under the base task's Lock keeps any
                // concurrent handler calls from corrupting it.
                lock (Lock)
                {
                    // The node is named by the response's source address (SA), that is the node
                    // that answered, not the functional target.
                    Results.Add(Tea2PlusFaultClearing.CreateResult(new Tea2PlusNodeId(parameters.AddressInfo.SA), error));
                }
            }
        }
    }
}
