/*
 * Progress data for a parameter update that also reports an ECUResets count as a plain int.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    public interface IParameterUpdateProgressChangedArgs
    {
        int ECUResets { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
