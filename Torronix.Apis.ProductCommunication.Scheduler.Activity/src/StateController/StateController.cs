/*
 * Runs the states of a state context one at a time and relays their responses through one subject
 * that callers observe. Run subscribes to the observable returned by Execute. When that stream
 * completes, Run either completes the subject on the last state or calls itself to start the next
 * state. Errors are sorted: a key-cycling error becomes a KeyCyclingResponse, a canceled error
 * moves on or is rethrown on the last state, and any other error is sent as an ActionErrorResponse
 * value without advancing.
 */
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController
{
    internal class StateController : IStateController
    {
        private readonly IStateContext stateContext;
        private readonly ISubject<IResponse> controllerSubject;
        /// <summary>
        /// Holds the subscription for the state now running; each Run replaces it.
        /// </summary>
        private IDisposable subscriptionDisposable;

        public IObservable<IResponse> Observable => controllerSubject.AsObservable();

        public StateController(IStateContext stateContext)
        {
            this.stateContext = stateContext;
            controllerSubject = new Subject<IResponse>();
        }

        public void Run()
        {
            // Drops the previous state's subscription before subscribing to the next state.
            subscriptionDisposable?.Dispose();
            // If Execute returns null, nothing is subscribed, the field stays null and no response
            // is emitted.
            subscriptionDisposable = stateContext.Execute()
                ?.Subscribe(
                    x => { controllerSubject.OnNext(x); },
                    delegate(Exception x)
                    {
                        // Reported as a normal value, so the subject stays open, but the
                        // controller does not advance to another state.
                        if (x is KeyCyclingRequiredException)
                        {
                            controllerSubject.OnNext(new KeyCyclingResponse());
                            return;
                        }
                        
                        /* If cancelled then Run the next state, else send the error back out */
                        if (stateContext.IsCanceled)
                        {
                            if (stateContext.IsLastState)
                            {
                                controllerSubject.OnError(x);
                            }
                            else
                            {
                                // Moves on to the next state after a canceled one; this call
                                // disposes the subscription that just errored.
                                Run();
                            }
                        }
                        else
                        {
                            // Wrapping the error as a value keeps observers subscribed, because
                            // OnError would end the subject for good.
                            controllerSubject.OnNext(new ActionErrorResponse(x));
                        }
                    },
                    delegate
                    {
                        if (stateContext.IsLastState)
                        {
                            controllerSubject.OnCompleted();
                        }
                        else
                        {
                            Run();
                        }
                    });
        }
    }
}
