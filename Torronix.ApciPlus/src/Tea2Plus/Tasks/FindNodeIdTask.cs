/*
 * Probes one target address with tester present and treats any reply, positive or negative, as
 * proof that the node exists, raising NodeAnswerEvent and reporting the reply as handled.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class FindNodeIdTask : TesterPresentTask
    {
        public event Action<Tea2PlusNodeId> NodeAnswerEvent;

        public FindNodeIdTask(IDiagnosticServices appLayer, ushort sa, ushort ta, int priority) : base(appLayer, sa, ta, TAType.Physical, false, priority)
        {

        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            NodeEvent(parameters);
            return true;
        }

        protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            NodeEvent(parameters);
            return true;
        }

        /// <summary>
        /// The ID is built from the probed target ta, not from the reply's source address.
        /// </summary>
        private void NodeEvent(PrimitiveParams parameters)
        {
            if (NodeAnswerEvent != null)
            {
                NodeAnswerEvent(new Tea2PlusNodeId(ta));
            }
        }
    }
}
