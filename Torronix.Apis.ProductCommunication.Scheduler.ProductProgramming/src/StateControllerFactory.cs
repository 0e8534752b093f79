/*
 * Supplies a StateController for a given programming context; ProductProgrammingWithRecovery uses
 * it by default.
 */
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    internal class StateControllerFactory : IStateControllerFactory
    {
        /// <summary>
        /// Each call returns a new controller, so a recovery run gets one separate from the failed
        /// run.
        /// </summary>
        public IStateController CreateStateController(IProgrammingStateContext programmingContext)
        {
            return new StateController(programmingContext);
        }
    }
}
