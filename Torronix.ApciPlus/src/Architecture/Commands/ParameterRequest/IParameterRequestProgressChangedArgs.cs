/*
 * Progress data for a parameter request, carrying a list of parameters together with the
 * percentage and user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    public interface IParameterRequestProgressChangedArgs
    {
        IList<IParameter> Parameters { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
