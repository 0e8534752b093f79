/*
 * Prepares the nodes for programming, usually functionally (all nodes at once): extended
 * diagnostic session, DTC setting off and normal communication off (receive on, transmit off), the
 * last two as PreProgramming asks. Functional requests suppress the positive answers; a node that
 * does not support DTC setting or communication control is no failure. The time it took is kept as
 * statistics; Errors lists what failed.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class PreProgrammingStepTask : SequentialTaskSet
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <param name="physical">True: ai addresses one node whose answers are awaited; false: a functional request to all nodes.</param>
        public PreProgrammingStepTask(IDiagnosticServices appLayer, AI ai, ISequenceControl sequenceControl, Tea2PlusSoftwareDownload.PreProgramming preProgramming,
                                      int priority, bool physical)
            : base(priority)
        {
            preProgramming = preProgramming ?? new Tea2PlusSoftwareDownload.PreProgramming();
            bool suppress = !physical;
            Add(new Cliff(this, () => stopwatch.ResetTicks()));
            Add(new DiagnosticSessionControlTask(appLayer, ai.SA, ai.TA, ai.TAType, suppress, SessionType.ExtendedDiagnosticSession, priority));
            if (preProgramming.DisableDtcSetting)
            {
                Add(new ControlDTCSettingTask(appLayer, ai, suppress, DTCSettingType.Off, null, true, priority));
            }

            if (preProgramming.DisableNormalCommunication)
            {
                Add(new CommunicationControlTask(appLayer, ai, CommunicationControlSubFunction.enableRxAndDisableTx,
                                                 CommunicationTypeParameter.NormalCommunicationMessage, suppress, true, priority));
            }

            Add(new Cliff(this, () => Statistics = new PreProgrammingStepStatistics(stopwatch.Ticks)));
        }

        public PreProgrammingStepStatistics Statistics { get; private set; }

        public IList<Exception> Errors
        {
            get
            {
                var errors = new List<Exception>();
                Exception first = Exception ?? GetFirstException();
                if (first != null)
                {
                    errors.Add(first);
                }

                return errors;
            }
        }
    }
}
