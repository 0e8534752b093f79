/*
 * Turns a table from ProgrammingFlowState to delegate into an IStateFactory: StateFactory accepts
 * any table from its caller, while the flow subclasses pass fixed ones. CreateState checks the
 * key, then invokes the stored delegate, which yields a new state per call.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories
{
    internal class StateFactory : StateFactoryBase
    {
        public StateFactory(Dictionary<ProgrammingFlowState, Func<IState>> stateMapper) : base(stateMapper)
        {
        }
    }

    internal abstract class StateFactoryBase : IStateFactory
    {
        private readonly Dictionary<ProgrammingFlowState, Func<IState>> stateMapper;

        public StateFactoryBase(Dictionary<ProgrammingFlowState, Func<IState>> stateMapper)
        {
            // The dictionary is stored by reference, not copied, so later changes the caller makes
            // to it show up in lookups.
            this.stateMapper = stateMapper;
        }

        public IState CreateState(ProgrammingFlowState wantedState)
        {
            // Checking first turns a missing key into an ArgumentOutOfRangeException that names
            // the value, instead of the dictionary's KeyNotFoundException.
            if (!IsStateSupported(wantedState)) ThrowArgumentException(wantedState);
            return stateMapper[wantedState]();
        }

        public bool IsStateSupported(ProgrammingFlowState wantedState)
        {
            return stateMapper.ContainsKey(wantedState);
        }

        private static void ThrowArgumentException(ProgrammingFlowState wantedState)
        {
            throw new ArgumentOutOfRangeException(nameof(wantedState),
                $"Can not create a new state for enum value {wantedState}");
        }
    }
}
