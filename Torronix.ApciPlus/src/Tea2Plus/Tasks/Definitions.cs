/*
 * Declares small internal types that Tea2Plus tasks share: the two retry kinds, delegate
 * signatures for progress reporting, broadcast confirmations, cancellation polling, reading and
 * re-creating a task after an ECU reset, a DTC count record, and a task interface that yields
 * parameter results.
 */
using System;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Sessions;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal enum RetryType
    {
        HandlerBusy,
        BusyRepeatRequest
    }

    internal delegate void ProgressDelegate(Progress progress);
    internal delegate void ProgressWithItemsDelegate(Progress progress, object items);
    internal delegate void BroadcastConfirmDelegate(Communication.ApplicationLayerBase.BaseConfirmParams confirmParams);
    internal delegate bool CheckForCancelDelegate();
    internal delegate byte[] ReadDelegate(int maxNoOfBytes);
    internal delegate ITask CreateAndRestoreTaskDelegate(ECUResetSubfunction resetType, SessionType sessionType);
    internal struct NumberOfDtcResult
    {
        public byte DtcStatusAvailabilityMask;
        public byte DtcFormatIdentifier;
        public ushort DtcCount;
    }
    /// <summary>
    /// Combines task execution with disposal, so whoever obtains results through GetResult also
    /// owns the task and must dispose it.
    /// </summary>
    internal interface IParameterRequestTask : ITask, IDisposable
    {
        ParameterResults GetResult();
    }
}
