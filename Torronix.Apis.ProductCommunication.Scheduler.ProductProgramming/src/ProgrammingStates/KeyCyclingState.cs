/*
 * Runs a key cycling step that takes two passes and relies on a waiting flag held in the
 * programming state context. On the first Execute the flag is unset: the state sets it, moves the
 * context to currentKeyState and fails with KeyCyclingRequiredException. On a later Execute with
 * the flag set, it waits KeyCyclingConfiguration.KeyCyclingDelay milliseconds and clears the flag.
 * It then reports 100 percent progress, moves the context to nextState and completes. A context
 * that is not an IProgrammingStateContext makes the observable fail at once.
 */
using System;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class KeyCyclingState : IState
    {
        private readonly ProgrammingFlowState nextState;
        /// <summary>
        /// Keeps the enum default when the one-argument constructor is used, and the first pass
        /// sets the context to that value.
        /// </summary>
        private readonly ProgrammingFlowState currentKeyState;
        private IProgrammingStateContext stateContext;

        public string Name { get { return "KeyCyclingState"; } }

        public bool IsRestorable()
        {
            return false;
        }

        public ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.KeyCycling;
        }

        public KeyCyclingState(ProgrammingFlowState stateAfterKeyCycling)
        {
            nextState = stateAfterKeyCycling;
        }

        public KeyCyclingState(ProgrammingFlowState currentKeyState, ProgrammingFlowState stateAfterKeyCycling)
            : this(stateAfterKeyCycling)
        {
            this.currentKeyState = currentKeyState;
        }

        public System.IObservable<IResponse> Execute(IStateContext context)
        {
            // Work runs inside Observable.Create, so nothing happens until the observable is
            // subscribed, and it runs again for each subscription.
            return System.Reactive.Linq.Observable.Create<IResponse>(async observer =>
            {
                stateContext = context as IProgrammingStateContext;
                if (stateContext == null)
                {
                    observer.OnError(new System.Exception("IStateContext should be of type IProgrammingStateContext"));
                    return System.Reactive.Disposables.Disposable.Empty;
                }

                // The flag is set before the error, so the next execution takes the waiting
                // branch.
                if (!stateContext.IsWaitingForKeyCycling())
                {
                    stateContext.Log.Trace($"[{LoggingRules.ErrorLogCode}] {Name}");
                    stateContext.SetWaitingForKeyCycling(true);
                    stateContext.SetState(currentKeyState);
                    observer.OnError(new KeyCyclingRequiredException());
                }
                else
                {
                    stateContext.Log.Trace("Wait 15 seconds after key cycling");
                    // The delay is read from the static configuration on each call and is 15000 ms
                    // unless it has been changed.
                    await DelayExecution();
                    // The flag is cleared before completion, so a later run of this state starts
                    // again with the first pass.
                    stateContext.SetWaitingForKeyCycling(false);
                    stateContext.Log.Trace($"[{LoggingRules.CommonLogCode}] {Name} OK");
                    ReportFullProgress(observer);
                    stateContext.SetState(nextState);
                    stateContext.OnCompletedAction();
                    observer.OnCompleted();
                }

                return System.Reactive.Disposables.Disposable.Empty;
            });
        }

        public async Task DelayExecution()
        {
            await Task.Delay(KeyCyclingConfiguration.KeyCyclingDelay);
        }

        /// <summary>
        /// Nothing is subscribed, since Execute returns an empty disposable, so there is nothing to
        /// release.
        /// </summary>
        public void Unsubscribe()
        {
        }

        private void ReportFullProgress(IObserver<IResponse> observer)
        {
            observer.OnNext(new ProgressResponse(ProgrammingState.KeyCycling, 100));
        }
    }
}
