/*
 * Completion data for a node request, carrying node results together with cancellation, error and
 * user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public interface INodeRequestAsyncCompletedArgs
    {
        INodeResults NodeResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
