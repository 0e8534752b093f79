/*
 * Progress data for parameter control: a percentage and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterControl
{
    public interface IParameterControlProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
