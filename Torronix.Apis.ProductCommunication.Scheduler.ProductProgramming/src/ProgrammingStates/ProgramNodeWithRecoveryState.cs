/*
 * A node-programming state that can be restored. When cancelled, it goes to the
 * reprogramming-nodes cancel response if any node in the state data is a Tea2 node, and otherwise
 * to the recovery cancel response.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class ProgramNodeWithRecoveryState : ProgramNodesStateBase
    {
        public ProgramNodeWithRecoveryState() : base()
        {

        }

        public override bool IsRestorable()
        {
            return true;
        }

        protected override ProgrammingFlowState GetStateOnCancel()
        {
            if (stateContext.StateData.Nodes.Any(id => id.IsTea2Node))
            {
                return ProgrammingFlowState.CancelReprogrammingNodesResponse;
            }
            return ProgrammingFlowState.CancelRecoveryResponse;
        }

    }
}
