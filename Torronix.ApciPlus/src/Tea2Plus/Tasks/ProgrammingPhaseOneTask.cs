/*
 * One phase of a software download (the bootloader phase or the software phase): pre-programming
 * (when the sequence control includes it; sent functionally to all nodes), the programming of the
 * phase's nodes, and post-programming (reset of the programmed nodes, functional default
 * session). Post-programming also runs when programming failed, so no node is left in the
 * programming session; the phase then fails with the programming failure. A failing
 * pre-programming ends the phase unless the sequence control continues despite errors. Progress is
 * reported in basis points of the phase with a SoftwareDownloadStage as details (pre 3 %,
 * programming 94 %, post 3 %).
 */
using System;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Runs one download phase as a fixed sequence: optional pre-programming, programming of the
    /// phase's nodes, post-programming, and a last step that fails the phase if programming failed.
    /// Programming is wrapped in a Shield, so its failure does not stop post-programming from
    /// running. The programming and post-programming steps share one ProgrammingManager, which
    /// tells post-programming which nodes to reset.
    /// </summary>
    internal class ProgrammingPhaseOneTask : SequentialTaskSet
    {
        private const int PreShare = 300;
        private const int ProgrammingShare = 9400;
        private const int PostShare = 300;
        private const long PreAndPostEstimateMs = 2000;

        internal readonly PreProgrammingStepTask preProgrammingStep;
        internal readonly ProgrammingStepTask programmingStep;
        internal readonly PostProgrammingStepTask postProgrammingStep;
        private readonly SoftwareDownloadPhase phase;

        internal ProgrammingPhaseOneTask(IDiagnosticServices appLayer, ushort sa, bool abortOnNodeError, ISequenceControl sequenceControl, int priority,
                                         Fingerprint writeFingerprint, ProgrammingSpecification specification, bool eraseMemoryOnly,
                                         GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval, SoftwareDownloadPhase phase)
            : base(priority)
        {
            this.phase = phase;
            // This single instance must reach both the programming step and the post-programming
            // step. Otherwise post-programming sees no programmed nodes and resets none.
            var programmingManager = new ProgrammingManager();
            IConnection connection = CommunicationBroker.Instance.GetConnection(appLayer);
            // The connection's broadcast address is the functional target of both pre-programming
            // and post-programming's default session request.
            ushort functionalTa = ConnectionToAddress<BroadcastAddress>.Instance.Get(connection);

            if (sequenceControl.IncludePreProgrammingStep)
            {
                preProgrammingStep = new PreProgrammingStepTask(appLayer, new AI(sa, functionalTa, TAType.Functional), sequenceControl,
                                                                new Tea2PlusSoftwareDownload.PreProgramming(), priority, false);
                // With ContinueDespiteError the Shield keeps a pre-programming failure from ending
                // the sequence. Its errors are still reported through Errors in GetResult.
                Add(sequenceControl.ContinueDespiteError ? (ITask)new Shield<PreProgrammingStepTask>(preProgrammingStep) : preProgrammingStep);
            }

            programmingStep = new ProgrammingStepTask(appLayer, sa, specification, sequenceControl, abortOnNodeError, writeFingerprint, eraseMemoryOnly,
                                                      getKeyForPrimaryBootloaderApproval, programmingManager, priority);
            Add(new Shield<ProgrammingStepTask>(programmingStep));
            postProgrammingStep = new PostProgrammingStepTask(appLayer, sa, functionalTa, programmingManager, priority);
            Add(postProgrammingStep);
            // This step is added last, so the programming failure is raised only after
            // post-programming has run.
            Add(new Cliff(this, ReportProgrammingFailure));
        }

        public SoftwareDownloadPhase Phase => phase;

        public long EstimateTimeMs()
        {
            // Pre- and post-programming are not estimated per node; they add a fixed 2000 ms to
            // the programming step's estimate.
            return programmingStep.EstimateTimeMs() + PreAndPostEstimateMs;
        }

        public ProgrammingResults GetResult()
        {
            // preProgrammingStep is null when the sequence control excludes pre-programming, so
            // the pre-programming result then gets null errors.
            return new ProgrammingResults(programmingStep.GetResult(),
                                          new PreProgrammingResult(preProgrammingStep?.Errors),
                                          new PostProgrammingResult(postProgrammingStep.PostProgrammingErrors));
        }

        public override Progress GetProgress()
        {
            SoftwareDownloadStep step;
            int basisPoints;
            if (State == TaskState.Completed)
            {
                step = SoftwareDownloadStep.PostProgrammingStep;
                basisPoints = 10000;
            }
            else if (postProgrammingStep.State != TaskState.Idle)
            {
                step = SoftwareDownloadStep.PostProgrammingStep;
                // While post-programming runs the value is 9700, and it becomes 10000 once
                // post-programming is done.
                basisPoints = PreShare + ProgrammingShare + (postProgrammingStep.IsDone() ? PostShare : 0);
            }
            else if (programmingStep.State != TaskState.Idle)
            {
                step = SoftwareDownloadStep.ProgrammingStep;
                // Multiplying before dividing keeps integer precision: at 37 % programming this
                // gives 300 + 9400 * 37 / 100 = 3778.
                basisPoints = PreShare + ProgrammingShare * programmingStep.GetProgress().Percentage / 100;
            }
            else
            {
                step = SoftwareDownloadStep.PreProgrammingStep;
                // Pre-programming reports 0 until it is done. Without pre-programming the value
                // stays 0 until programming starts.
                basisPoints = preProgrammingStep != null && preProgrammingStep.IsDone() ? PreShare : 0;
            }

            return new Progress(basisPoints, true, new SoftwareDownloadStage(phase, step, basisPoints));
        }

        public override object PopProgressItems()
        {
            return programmingStep.PopProgressItems();
        }

        public override void Dispose()
        {
            // Temporary connections of the node programmings are dropped before the base disposal,
            // even when the sequence never reached its own disconnect step.
            programmingStep.DisconnectTemporaries();
            base.Dispose();
        }

        private void ReportProgrammingFailure()
        {
            if (programmingStep.State == TaskState.Failed)
            {
                // If the programming step has no exception of its own, the first exception of its
                // inner tasks is used, and a generic one as the last fallback.
                Set(programmingStep.Exception ?? programmingStep.GetFirstException() ?? new Exception("Programming failed."));
            }
        }
    }
}
