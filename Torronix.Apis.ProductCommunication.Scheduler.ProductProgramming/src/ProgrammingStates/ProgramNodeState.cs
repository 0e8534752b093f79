/*
 * Picks the flow state that follows a cancelled programming run by checking conditions in a fixed
 * priority, where the first match wins.
 */
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    class ProgramNodeState : ProgramNodesStateBase
    {
        public ProgramNodeState() : base(false)
        {
        }

        public ProgramNodeState(ProgrammingFlowState nextState) : base(nextState, false)
        {
        }

        protected override ProgrammingFlowState GetStateOnCancel()
        {
            // Checked first, so a run that programmed Tea2 nodes goes to UpdateTea2Db even when
            // other nodes also succeeded.
            if (Tea2NodesProgrammed())
            {
                return ProgrammingFlowState.UpdateTea2Db;
            }

            if (stateContext.StateData.SuccessfullyProgrammedNodes.Any())
            {
                return ProgrammingFlowState.CreateSummaryMessages;
            }

            // Reached only when Tea2NodesProgrammed is false and no node succeeded.
            if (stateContext.StateData.Nodes.Any(id => id.IsTea2Node))
            {
                return ProgrammingFlowState.UnlockTea2Database;
            }

            // An empty Nodes list also ends here.
            return ProgrammingFlowState.Inform;
        }
    }
}
