/*
 * Progress data for a vehicle parameter update; NodeProgresses maps string keys to int values, so
 * each key appears at most once.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    public interface IVehicleParameterUpdateProgressChangedArgs
    {
        Dictionary<string, int> NodeProgresses { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
