/*
 * Holds the changing progress of one product programming operation and runs it one flow state at a
 * time. The constructor either restores CachedStateData from the persistent cache under an
 * operation id or starts fresh at Idle, then takes its state factory from the operation
 * definitions. Execute builds the state object for StateData.CurrentState, or a one-off reconnect
 * state, and returns its response stream after passing this context, whose SetState and
 * OnErrorAction(s) change StateData. Errors and Cancel both move CurrentState to a cancel target
 * and record error reports, and SaveInPersistentCache writes StateData back under the same
 * operation id that the constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class ProgrammingStateContext : IProgrammingStateContext
    {
        private readonly IStateFactory stateFactory;
        /// <summary>
        /// Exposed only through IsWaitingForKeyCycling and SetWaitingForKeyCycling.
        /// </summary>
        private bool isWaitingForUserAction;
        /// <summary>
        /// Set by ReconnectRequired and consumed by the next Execute, which clears it after one
        /// use.
        /// </summary>
        private bool withReconnect;
        private readonly IPersistentCache persistentCache;

        public IActivityScheduler Scheduler { get; }
        public IProductServices ProductServices { get; }
        public CachedStateData StateData { get; set; }
        public ILog Log { get; }
        public IFileDownloader FileDownloader { get; }
        public IFileRepository FileRepository { get; }
        public Domain.Products.Product Product { get; }
        // A state the factory does not handle ends the flow, as Execute reports it (see there).
        public bool IsLastState => StateData.CurrentState == ProgrammingFlowState.DataTransferComplete || !stateFactory.IsStateSupported(StateData.CurrentState);
        public bool IsCanceled { get; set; }
        public Guid Identifier { get; }
        public Exception ExceptionOnCancel { get; set; }
        public Cache.ICache Cache { get; set; }
        public IState CurrentState { get; private set; }
        /// <summary>
        /// True only when the operation definition produced a RecoveryStateFactory.
        /// </summary>
        public bool IsRestoreMode => stateFactory is RecoveryStateFactory;
        /// <summary>
        /// Target of Cancel. Until SetState or an error handler changes it, a cancel moves the flow
        /// to ReportProgrammingChanges.
        /// </summary>
        public ProgrammingFlowState StateOnCancel { get; private set; } = ProgrammingFlowState.ReportProgrammingChanges;
        public bool IsStateRestorable { get; private set; }

        internal ProgrammingStateContext(ILog log, IActivityScheduler scheduler, string partnerId, IProductServices productServices, IFileDownloader fileDownloader, IFileRepository fileRepository,
            Domain.Products.Product product, OperationDefinition operationDefinition = null, PersistentCache persistentCache = null, Guid? id = null, Guid? operationId = null)
        {
            Log = log;
            Scheduler = scheduler;
            ProductServices = productServices ?? throw new ArgumentNullException(nameof(productServices));
            Product = product ?? throw new ArgumentNullException(nameof(product));
            FileDownloader = fileDownloader;
            FileRepository = fileRepository;
            Identifier = id ?? Guid.NewGuid();

            // Resuming needs both a cache and an operation id. When state is restored, the
            // operationDefinition and partnerId arguments are ignored because StateData already
            // carries its own definitions.
            if (persistentCache != null && operationId.HasValue)
            {
                StateData = GetCachedState(persistentCache, operationId.Value);
            }

            // Kept for SaveInPersistentCache and ClearCache, so a context built without a cache
            // still gets one backed by the file repository.
            this.persistentCache = persistentCache ?? new PersistentCache(fileRepository, Log);

            if (StateData == null)
            {
                StateData = new CachedStateData
                {
                    PartnerId = partnerId,
                    ProductIdentifier = product.ProductId,
                    ProgrammingStatus = true,
                    CurrentState = ProgrammingFlowState.Idle,
                    OperationDefinitions = operationDefinition
                };

                // Only replace operations carry transferable parameters into the new state data.
                if (operationDefinition is ReplaceOperationDefinition replaceOperationDefinition)
                {
                    StateData.TransferableParameters = replaceOperationDefinition.Transferables;
                }
            }

            // The factory comes from whichever definitions StateData holds, cached or new. A
            // missing definition and a missing factory both surface as ArgumentNullException for
            // operationDefinition.
            var stateFactory = StateData.OperationDefinitions?.GetStateFactory();

            this.stateFactory = stateFactory ?? throw new ArgumentNullException(nameof(operationDefinition));
        }

        private CachedStateData GetCachedState(IPersistentCache cache, Guid operationId)
        {
            dynamic cacheObject = cache.Extract(operationId);

            // An absent or empty cache entry returns null, which makes the constructor start a
            // fresh Idle state.
            if (cacheObject != null && ((JObject)cacheObject).HasValues)
            {
                return new CachedStateData().FromJsonObject(cacheObject);
            }

            return null;
        }

        /// <summary>
        /// Every transition also makes the new state the cancel target, so a later Cancel stays on
        /// it unless an error handler picks another.
        /// </summary>
        public void SetState(ProgrammingFlowState state)
        {
            StateData.LastState = StateData.CurrentState;
            StateData.CurrentState = state;
            StateOnCancel = state;
        }

        /// <summary>
        /// Steps back once only: LastState is left unchanged, so a second call changes nothing
        /// more.
        /// </summary>
        public void SetLastStateToCurrentState()
        {
            StateData.CurrentState = StateData.LastState;
        }

        public void ReconnectRequired()
        {
            withReconnect = true;
        }

        /// <summary>
        /// Jumps straight to the cancel target. The next Execute runs that state, or fails with
        /// ExceptionOnCancel if the factory does not support it.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
            StateData.ProgrammingStatus = false;
            StateData.CurrentState = StateOnCancel;
        }

        public bool IsWaitingForKeyCycling()
        {
            return isWaitingForUserAction;
        }

        public void SetWaitingForKeyCycling(bool waiting)
        {
            isWaitingForUserAction = waiting;
        }

        public IObservable<IResponse> Execute()
        {
            Log.Debug($"Execute initialized : {StateData.CurrentState}");

            if (!stateFactory.IsStateSupported(StateData.CurrentState))
            {
                return IsCanceled ? Observable.Throw<IResponse>(ExceptionOnCancel) : Observable.Empty<IResponse>();
            }

            // A pending reconnect wraps the current flow state instead of running it, so the name
            // logged below is the reconnect state's.
            if (withReconnect)
            {
                CurrentState = new ReconnectWithValidationState(StateData.CurrentState);
                withReconnect = false;
            }
            else
            {
                CurrentState = stateFactory.CreateState(StateData.CurrentState);
            }

            Log.Debug("Execute state : " + CurrentState.Name);
            return CurrentState.Execute(this);
        }

        public void OnErrorAction(Exception exception, ProgrammingFlowState stateOnCancel)
        {
            // A single error is itself the cancel exception, while several are wrapped in a
            // ParallelExecutionException.
            OnErrorActions(new List<Exception> { exception }, stateOnCancel, exception);
        }

        public void OnErrorActions(List<Exception> exceptions, ProgrammingFlowState stateOnCancel)
        {
            OnErrorActions(exceptions, stateOnCancel, new ParallelExecutionException(exceptions));
        }

        /// <summary>
        /// Moves the flow to stateOnCancel and adds one report per exception. Reports made after
        /// Cancel are Warnings with code 0, and earlier ones are Failures with code 1. Only while
        /// not canceled does it overwrite ExceptionOnCancel and read IsRestorable from
        /// CurrentState, so Execute must already have set CurrentState.
        /// </summary>
        private void OnErrorActions(List<Exception> exceptions, ProgrammingFlowState stateOnCancel, Exception exceptionOnCancel)
        {
            StateOnCancel = stateOnCancel;

            StateData.LastState = StateData.CurrentState;
            StateData.CurrentState = stateOnCancel;

            foreach (var exception in exceptions)
            {
                var errorReport = CreateProgrammingErrorReport(exception);
                StateData.ProgrammingErrorReports.Add(errorReport);
            }

            if (!IsCanceled)
            {
                ExceptionOnCancel = exceptionOnCancel;
                IsStateRestorable = CurrentState.IsRestorable();
            }
        }

        private ProgrammingErrorReport CreateProgrammingErrorReport(Exception exception)
        {
            var severity = IsCanceled ? ProgrammingErrorSeverity.Warning : ProgrammingErrorSeverity.Failure;
            var code = IsCanceled ? 0 : 1;

            return new ProgrammingErrorReport(severity, exception.Message, code);
        }

        private List<ProgrammingErrorReport> GetErrorReports()
        {
            return StateData.ProgrammingErrorReports.Where(p => p.Severity == ProgrammingErrorSeverity.Failure).ToList();
        }

        public void AddProgrammingErrorReport(ProgrammingErrorSeverity warning, string message, int resultCode)
        {
            // Always records Warning severity, with the given message and result code.
            StateData.ProgrammingErrorReports.Add(new ProgrammingErrorReport(severity: ProgrammingErrorSeverity.Warning, message: message, resultCode: resultCode));
        }

        public void SaveInPersistentCache()
        {
            // Keyed by the operation id the constructor uses to restore, and serialized with
            // ToJsonObject, the counterpart of FromJsonObject in GetCachedState.
            persistentCache.Save(StateData.OperationDefinitions.OperationId, StateData.ToJsonObject());
        }

        /// <summary>
        /// Completion persists the state rather than clearing it. Clearing happens only through
        /// ClearCache.
        /// </summary>
        public void OnCompletedAction()
        {
            SaveInPersistentCache();
        }

        public void ClearCache()
        {
            persistentCache.Clear(StateData.OperationDefinitions.OperationId);
            // Also deletes the repository files listed in OrderSoftwareData, which must be set by
            // then.
            FileRepository.DeleteFile(StateData.OrderSoftwareData.ContentReferences.ToList());
        }

        public void ChangeProgrammingErrorsToWarning()
        {
            // GetErrorReports returns a new list, so the loop can remove from and append to the
            // original without changing what it iterates.
            var errorReports = GetErrorReports();
            var programmingErrorReports = StateData.ProgrammingErrorReports;
            errorReports.ForEach(p =>
            {
                programmingErrorReports.Remove(p);
                // Converted entries move to the end with code 0, so [Failure a 1, Warning b 0]
                // becomes [Warning b 0, Warning a 0].
                programmingErrorReports.Add(new ProgrammingErrorReport(severity: ProgrammingErrorSeverity.Warning, message: p.Message, resultCode: 0));
            });
        }
    }
}
