/*
 * Declares completion and progress data for defining a dynamic data identifier; completion carries
 * one result object plus cancellation, error and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.DefineDynamicDataIdentifier
{
    public interface IDefineDynimicDataIdentifierCompletedEventArgs
    {
        IDefineDynamicDataIdentifierResult Result { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }

    public interface IDefineDynamicDataIdentifierProgressChangedEventArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
