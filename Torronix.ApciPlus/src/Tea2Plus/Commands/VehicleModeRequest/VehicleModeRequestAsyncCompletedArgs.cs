/*
 * Completion arguments of a vehicle mode request: the results, or the error that ended it.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Commands.VehicleModeRequest
{
    public class VehicleModeRequestAsyncCompletedArgs : AsyncCompletedEventArgs
    {
        public VehicleModeRequestAsyncCompletedArgs(IResults result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Result = result;
        }

        public IResults Result { get; }
    }
}
