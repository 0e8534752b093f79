using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories
{
    /// <summary>
    /// Creates the states of one programming flow from their flow keys.
    /// </summary>
    internal interface IStateFactory
    {
        IState CreateState(ProgrammingFlowState wantedState);
        bool IsStateSupported(ProgrammingFlowState wantedState);
    }
}
