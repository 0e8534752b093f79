using System;
using System.Collections.Generic;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// The context a programming flow runs in: the services the states use, the state data they share and
    /// the flow state they move through.
    /// </summary>
    internal interface IProgrammingStateContext : IStateContext
    {
        IActivityScheduler Scheduler { get; }
        IProductServices ProductServices { get; }
        CachedStateData StateData { get; }
        ILog Log { get; }
        IFileDownloader FileDownloader { get; }
        IFileRepository FileRepository { get; }
        Domain.Products.Product Product { get; }
        Guid Identifier { get; }
        Exception ExceptionOnCancel { get; }
        bool IsRestoreMode { get; }
        bool IsStateRestorable { get; }

        void SetState(ProgrammingFlowState state);
        void SetLastStateToCurrentState();
        void ReconnectRequired();
        void Cancel();
        bool IsWaitingForKeyCycling();
        void SetWaitingForKeyCycling(bool waiting);

        /// <summary>
        /// Records the error and the state to continue from on cancel; without one, a cancel
        /// continues with reporting the programming changes.
        /// </summary>
        void OnErrorAction(Exception exception, ProgrammingFlowState stateOnCancel = ProgrammingFlowState.ReportProgrammingChanges);
        void OnErrorActions(List<Exception> exceptions, ProgrammingFlowState stateOnCancel);

        /// <summary>
        /// Adds a warning report; without a result code it is 0, the code warnings carry.
        /// </summary>
        void AddProgrammingErrorReport(ProgrammingErrorSeverity warning, string message, int resultCode = 0);
        void ChangeProgrammingErrorsToWarning();
        void SaveInPersistentCache();
        void OnCompletedAction();
        void ClearCache();
    }
}
