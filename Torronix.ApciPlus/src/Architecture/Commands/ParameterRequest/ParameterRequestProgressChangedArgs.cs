/*
 * Progress event data for a parameter request. It carries the parameters gathered so far along
 * with the percentage and user state, and forwards the latter through explicit interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Entities;

    public class ParameterRequestProgressChangedArgs : ProgressChangedEventArgs, IParameterRequestProgressChangedArgs
    {
        private IList<IParameter> parameters;

        internal ParameterRequestProgressChangedArgs(IList<IParameter> parameters, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            this.parameters = parameters;
        }

        public IList<IParameter> Parameters
        {
            get
            {
                // Returns the list reference given at construction without copying, so the handler
                // and the producer share the same list.
                return this.parameters;
            }
        }

        int IParameterRequestProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return ProgressPercentage;
            }
        }

        object IParameterRequestProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
