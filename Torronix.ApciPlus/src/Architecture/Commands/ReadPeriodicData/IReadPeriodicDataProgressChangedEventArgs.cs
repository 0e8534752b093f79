/*
 * Progress data for reading periodic data, carrying a concrete list of samples with percentage and
 * state.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData
{
    public interface IReadPeriodicDataProgressChangedEventArgs
    {
        List<PeriodicDataSample> ProgressItems { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
