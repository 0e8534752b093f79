/*
 * Defines five fixed programming flows, each a table from ProgrammingFlowState to a delegate that
 * StateFactoryBase calls to build the state for that key. Many states are constructed with other
 * keys of the same table, which chains the steps; a key that is named but not registered cannot be
 * created by that factory. The tables differ mainly in what follows OrderSoftwareState, which
 * children each ParallelState holds, and which keys are registered at all. Every delegate builds
 * new objects on each call, including the ParallelState child list, so no state instance is reused
 * between requests.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories
{
    /// <summary>
    /// Flow in which OrderSoftwareState names ParallelStateSoftwareDownload, whose ParallelState
    /// holds SoftwareDownloadState as its single child and then names FinishedState. FinishedState
    /// is not a key in this table, so IsStateSupported returns false for it and CreateState throws
    /// ArgumentOutOfRangeException if this factory is asked for it.
    /// </summary>
    internal class PreloadProgrammingStateFactory : StateFactoryBase
    {
        /// <summary>
        /// A second chain starts at DtcPreconditionCheckState, which names
        /// ParallelStateReadUnpackageParameters; that ParallelState holds
        /// ReadTransferableParameterForReplace alone and names ProgramNodeState. Neither
        /// OrderSoftwareState nor the download step names DtcPreconditionCheckState in this table.
        /// WriteTransferableParametersState names WriteUnpackageParametersState, which receives
        /// ReportProgrammingChangeState for both of its arguments, so both point at the same entry.
        /// Each KeyCyclingState is given the key it is registered under plus one paired key:
        /// ProgramNodeState, NodeReaderState, ReportProgrammingChangeState or
        /// DtcPostconditionCheckState.
        /// </summary>
        public PreloadProgrammingStateFactory() : base
        (new Dictionary<ProgrammingFlowState, Func<IState>>
            {
                {
                    ProgrammingFlowState.OrderSoftwareState,
                    () => new OrderSoftwareState(ProgrammingFlowState.ParallelStateSoftwareDownload)
                },
                {
                    ProgrammingFlowState.ParallelStateSoftwareDownload,
                    () => new ParallelState(
                            new List<IState> { new SoftwareDownloadState() },
                            ProgrammingFlowState.FinishedState
                        )
                },
                {
                    ProgrammingFlowState.DtcPreconditionCheckState,
                    () => new DtcPreconditionCheckState(ProgrammingFlowState.ParallelStateReadUnpackageParameters)
                },
                {
                    ProgrammingFlowState.ParallelStateReadUnpackageParameters,
                    () => new ParallelState(
                        new List<IState> { new ReadTransferableParameterForReplace() },
                        ProgrammingFlowState.ProgramNodeState
                        )
                },
                {
                    ProgrammingFlowState.NodeReaderState,
                    () => new NodeReaderState()
                },
                {
                    ProgrammingFlowState.ProgramNodeState,
                        () => new ProgramNodeState()
                },
                {
                    ProgrammingFlowState.ReportProgrammingChangeState,
                        () => new ReportProgrammingChangeState()
                },
                {
                    ProgrammingFlowState.WriteTransferableParametersState,
                        () => new WriteTransferableParametersState(ProgrammingFlowState.WriteUnpackageParametersState)
                },
                {
                    ProgrammingFlowState.WriteUnpackageParametersState,
                        () => new WriteUnpackageParametersState(ProgrammingFlowState.ReportProgrammingChangeState, ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.DtcClearanceState,
                        () => new DtcClearanceState()
                },
                {
                    ProgrammingFlowState.DtcPostconditionCheckState,
                        () => new DtcPostconditionCheckState()
                },
                {
                    ProgrammingFlowState.KeyCyclingStateProgramNode,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateProgramNode, ProgrammingFlowState.ProgramNodeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateNodeReader,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateNodeReader, ProgrammingFlowState.NodeReaderState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateReportProgrammingChange, () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateReportProgrammingChange,
                        ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        ProgrammingFlowState.DtcPostconditionCheckState)
                }
            })
        {
        }
    }

    /// <summary>
    /// Flow in which OrderSoftwareState names DtcPreconditionCheckState, which names
    /// ParallelStateSoftwareDownloadReadTransferableParameters. That ParallelState holds both
    /// SoftwareDownloadState and ReadTransferableParametersState as children and names
    /// ProgramNodeState next.
    /// </summary>
    internal class ProgrammingWithoutRecoveryStateFactory : StateFactoryBase
    {
        /// <summary>
        /// Apart from this opening chain, the entries match the preload table: plain
        /// ProgramNodeState and NodeReaderState, the write steps chained through
        /// WriteUnpackageParametersState to ReportProgrammingChangeState, and the same four
        /// KeyCyclingState pairs. This table has no entry for FinishedState,
        /// ParallelStateSoftwareDownload or ParallelStateReadUnpackageParameters, so CreateState
        /// throws for those keys here.
        /// </summary>
        public ProgrammingWithoutRecoveryStateFactory() : base
        (new Dictionary<ProgrammingFlowState, Func<IState>>
            {
                {
                    ProgrammingFlowState.OrderSoftwareState,
                    () => new OrderSoftwareState(ProgrammingFlowState.DtcPreconditionCheckState)
                },
                {
                    ProgrammingFlowState.DtcPreconditionCheckState,
                    () => new DtcPreconditionCheckState(ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters)
                },
                {
                    ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters,
                    () => new ParallelState(
                            new List<IState>
                                {
                                    new SoftwareDownloadState(),
                                    new ReadTransferableParametersState()
                                },
                            ProgrammingFlowState.ProgramNodeState
                        )
                },
                {
                    ProgrammingFlowState.NodeReaderState,
                    () => new NodeReaderState()
                },
                {
                    ProgrammingFlowState.ProgramNodeState,
                        () => new ProgramNodeState()
                },
                {
                    ProgrammingFlowState.ReportProgrammingChangeState,
                        () => new ReportProgrammingChangeState()
                },
                {
                    ProgrammingFlowState.WriteTransferableParametersState,
                        () => new WriteTransferableParametersState(ProgrammingFlowState.WriteUnpackageParametersState)
                },
                {
                    ProgrammingFlowState.WriteUnpackageParametersState,
                        () => new WriteUnpackageParametersState(ProgrammingFlowState.ReportProgrammingChangeState, ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.DtcClearanceState,
                        () => new DtcClearanceState()
                },
                {
                    ProgrammingFlowState.DtcPostconditionCheckState,
                        () => new DtcPostconditionCheckState()
                },
                {
                    ProgrammingFlowState.KeyCyclingStateProgramNode,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateProgramNode, ProgrammingFlowState.ProgramNodeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateNodeReader,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateNodeReader, ProgrammingFlowState.NodeReaderState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateReportProgrammingChange, () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateReportProgrammingChange,
                        ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        ProgrammingFlowState.DtcPostconditionCheckState)
                }
            })
        {
        }
    }

    /// <summary>
    /// Flow that opens like the no-recovery table, with OrderSoftwareState naming
    /// DtcPreconditionCheckState. Here, though, DtcPreconditionCheckState names
    /// ReadUnpackagedParametersState, a key registered in no other table and built without
    /// arguments. The ParallelState holding SoftwareDownloadState and
    /// ReadTransferableParametersState is registered as in the no-recovery table and names
    /// ProgramNodeState.
    /// </summary>
    internal class ProgrammingWithRecoveryStateFactory : StateFactoryBase
    {
        /// <summary>
        /// The ProgramNodeState key builds ProgramNodeWithRecoveryState, so any request for that
        /// key, which the ParallelState and KeyCyclingStateProgramNode both name, yields the
        /// recovery variant instead of plain ProgramNodeState. NodeReaderState is given
        /// ReportProgrammingChangeState as an argument, which no other table does. Both write
        /// states are built without arguments, unlike the preload, no-recovery and replace tables,
        /// so this table gives them no following key. DtcClearanceState, DtcPostconditionCheckState
        /// and the four KeyCyclingState pairs match every other table.
        /// </summary>
        public ProgrammingWithRecoveryStateFactory() : base
        (new Dictionary<ProgrammingFlowState, Func<IState>>
            {
                {
                    ProgrammingFlowState.OrderSoftwareState,
                    () => new OrderSoftwareState(ProgrammingFlowState.DtcPreconditionCheckState)
                },
                {
                    ProgrammingFlowState.DtcPreconditionCheckState,
                    () => new DtcPreconditionCheckState(ProgrammingFlowState.ReadUnpackagedParametersState)
                },
                {
                    ProgrammingFlowState.ReadUnpackagedParametersState,
                    () => new ReadUnpackagedParametersState()
                },
                {
                    ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters,
                    () => new ParallelState(
                            new List<IState>
                                {
                                    new SoftwareDownloadState(),
                                    new ReadTransferableParametersState()
                                },
                            ProgrammingFlowState.ProgramNodeState
                        )
                },
                {
                    ProgrammingFlowState.NodeReaderState,
                    () => new NodeReaderState(ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.ProgramNodeState,
                        () => new ProgramNodeWithRecoveryState()
                },
                {
                    ProgrammingFlowState.ReportProgrammingChangeState,
                        () => new ReportProgrammingChangeState()
                },
                {
                    ProgrammingFlowState.WriteTransferableParametersState,
                        () => new WriteTransferableParametersState()
                },
                {
                    ProgrammingFlowState.WriteUnpackageParametersState,
                        () => new WriteUnpackageParametersState()
                },
                {
                    ProgrammingFlowState.DtcClearanceState,
                        () => new DtcClearanceState()
                },
                {
                    ProgrammingFlowState.DtcPostconditionCheckState,
                        () => new DtcPostconditionCheckState()
                },
                {
                    ProgrammingFlowState.KeyCyclingStateProgramNode,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateProgramNode, ProgrammingFlowState.ProgramNodeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateNodeReader,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateNodeReader, ProgrammingFlowState.NodeReaderState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateReportProgrammingChange, () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateReportProgrammingChange,
                        ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        ProgrammingFlowState.DtcPostconditionCheckState)
                }
            })
        {
        }
    }

    /// <summary>
    /// Flow in which OrderSoftwareState names
    /// ParallelStateSoftwareDownloadReadTransferableParameters directly, and that key's
    /// ParallelState holds SoftwareDownloadState as its single child before naming
    /// ProgramNodeState. DtcPreconditionCheckState has no entry here, so CreateState throws
    /// ArgumentOutOfRangeException for it.
    /// </summary>
    internal class RecoveryStateFactory : StateFactoryBase
    {
        /// <summary>
        /// Plain ProgramNodeState and NodeReaderState are used. As in the with-recovery table,
        /// WriteTransferableParametersState and WriteUnpackageParametersState get no arguments, so
        /// this table gives them no following key. The DTC clearance and postcondition entries and
        /// the four KeyCyclingState pairs are the same as in every other table, so changing those
        /// pairs means editing all five constructors.
        /// </summary>
        public RecoveryStateFactory() : base
        (new Dictionary<ProgrammingFlowState, Func<IState>>
            {
                {
                    ProgrammingFlowState.OrderSoftwareState,
                    () => new OrderSoftwareState(ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters)
                },
                {
                    ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters,
                    () => new ParallelState(
                            new List<IState> { new SoftwareDownloadState() },
                            ProgrammingFlowState.ProgramNodeState
                        )
                },
                {
                    ProgrammingFlowState.NodeReaderState,
                    () => new NodeReaderState()
                },
                {
                    ProgrammingFlowState.ProgramNodeState,
                        () => new ProgramNodeState()
                },
                {
                    ProgrammingFlowState.ReportProgrammingChangeState,
                        () => new ReportProgrammingChangeState()
                },
                {
                    ProgrammingFlowState.WriteTransferableParametersState,
                        () => new WriteTransferableParametersState()
                },
                {
                    ProgrammingFlowState.WriteUnpackageParametersState,
                        () => new WriteUnpackageParametersState()
                },
                {
                    ProgrammingFlowState.DtcClearanceState,
                        () => new DtcClearanceState()
                },
                {
                    ProgrammingFlowState.DtcPostconditionCheckState,
                        () => new DtcPostconditionCheckState()
                },
                {
                    ProgrammingFlowState.KeyCyclingStateProgramNode,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateProgramNode, ProgrammingFlowState.ProgramNodeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateNodeReader,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateNodeReader, ProgrammingFlowState.NodeReaderState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateReportProgrammingChange, () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateReportProgrammingChange,
                        ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        ProgrammingFlowState.DtcPostconditionCheckState)
                }
            })
        {
        }
    }

    /// <summary>
    /// Flow that, like the recovery table, goes from OrderSoftwareState straight to
    /// ParallelStateSoftwareDownloadReadTransferableParameters and has no DtcPreconditionCheckState
    /// entry. Its ParallelState pairs SoftwareDownloadState with
    /// ReadTransferableParameterForReplace instead of ReadTransferableParametersState, then names
    /// ProgramNodeState.
    /// </summary>
    internal class ReplaceProgrammingStateFactory : StateFactoryBase
    {
        /// <summary>
        /// The remaining entries follow the preload and no-recovery tables: plain ProgramNodeState
        /// and NodeReaderState, and WriteTransferableParametersState naming
        /// WriteUnpackageParametersState, which receives ReportProgrammingChangeState for both
        /// arguments. ReadTransferableParameterForReplace also appears in the preload table's
        /// ParallelStateReadUnpackageParameters step, so a change to that state affects both flows.
        /// </summary>
        public ReplaceProgrammingStateFactory() : base
        (new Dictionary<ProgrammingFlowState, Func<IState>>
            {
                {
                    ProgrammingFlowState.OrderSoftwareState,
                    () => new OrderSoftwareState(ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters)
                },
                {
                    ProgrammingFlowState.ParallelStateSoftwareDownloadReadTransferableParameters,
                    () => new ParallelState(
                            new List<IState>
                                {
                                    new SoftwareDownloadState(),
                                    new ReadTransferableParameterForReplace()
                                },
                            ProgrammingFlowState.ProgramNodeState
                        )
                },
                {
                    ProgrammingFlowState.NodeReaderState,
                    () => new NodeReaderState()
                },
                {
                    ProgrammingFlowState.ProgramNodeState,
                        () => new ProgramNodeState()
                },
                {
                    ProgrammingFlowState.ReportProgrammingChangeState,
                        () => new ReportProgrammingChangeState()
                },
                {
                    ProgrammingFlowState.WriteTransferableParametersState,
                        () => new WriteTransferableParametersState(ProgrammingFlowState.WriteUnpackageParametersState)
                },
                {
                    ProgrammingFlowState.WriteUnpackageParametersState,
                        () => new WriteUnpackageParametersState(ProgrammingFlowState.ReportProgrammingChangeState, ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.DtcClearanceState,
                        () => new DtcClearanceState()
                },
                {
                    ProgrammingFlowState.DtcPostconditionCheckState,
                        () => new DtcPostconditionCheckState()
                },
                {
                    ProgrammingFlowState.KeyCyclingStateProgramNode,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateProgramNode, ProgrammingFlowState.ProgramNodeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateNodeReader,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateNodeReader, ProgrammingFlowState.NodeReaderState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateReportProgrammingChange, () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateReportProgrammingChange,
                        ProgrammingFlowState.ReportProgrammingChangeState)
                },
                {
                    ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        () => new KeyCyclingState(ProgrammingFlowState.KeyCyclingStateDtcPostCondition,
                        ProgrammingFlowState.DtcPostconditionCheckState)
                }
            })
        {
        }
    }
}
