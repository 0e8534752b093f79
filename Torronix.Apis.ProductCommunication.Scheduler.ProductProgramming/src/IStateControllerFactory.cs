using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// Creates the state controller that runs the states of a programming context.
    /// </summary>
    internal interface IStateControllerFactory
    {
        IStateController CreateStateController(IProgrammingStateContext programmingContext);
    }
}
