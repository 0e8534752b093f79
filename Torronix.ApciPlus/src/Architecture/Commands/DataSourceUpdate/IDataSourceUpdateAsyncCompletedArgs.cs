/*
 * Completion data for a data source update: no result object, only cancellation, error and state.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Commands.DataSourceUpdate
{
    public interface IDataSourceUpdateAsyncCompletedArgs
    {
        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
