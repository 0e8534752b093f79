using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
	/// <summary>
	/// State responsible for executing parallel states
	/// </summary>
	internal class ParallelState : IState
	{
		private readonly ProgrammingFlowState nextState;
		private IProgrammingStateContext stateContext;
		private readonly List<IState> parallelStates;
		private readonly object lockObject = new object();

		private int statesRemaining;
		private List<Exception> stateExceptions;

		///<inheritdoc />
		public string Name { get { return "ParallelState"; } }

		/// <inheritdoc />
		public bool IsRestorable()
		{
			return false;
		}

		/// <inheritdoc />
		public ProgrammingState GetProgrammingState()
		{
			return ProgrammingState.PayloadDataCollectionInProgress; 
		}
		public ParallelState(List<IState> parallelStates, ProgrammingFlowState nextState)
		{
			this.parallelStates = parallelStates ?? throw new ArgumentNullException(nameof(parallelStates));
			this.nextState = nextState;
		}

		/// <inheritdoc />
		public IObservable<IResponse> Execute(IStateContext context)
		{
			// Counter and error list are reset on every Execute, before subscription, so each run
			// starts with a full count.
			stateContext = context as IProgrammingStateContext;
			statesRemaining = parallelStates.Count;
			stateExceptions = new List<Exception>();

			return Observable.Create<IResponse>(observer =>
			{
				if (stateContext == null)
				{
					observer.OnError(new Exception("IStateContext should be of type IProgrammingContext"));
					return Disposable.Empty;
				}

				stateContext.Log.Trace($"[{LoggingRules.StateEntering}] {Name}");

				// The tasks are not awaited; completion is tracked only through the shared
				// counter.
				foreach (var state in parallelStates)
				{
					//parallel execution
					Task.Run(() => ExecuteParallelState(state, observer));
				}

				return Disposable.Empty;
			});
		}

		/// <summary>
		/// Indicates if all states are finished
		/// </summary>
		private bool AllStatesCompleted()
		{
			return statesRemaining == 0;
		}

		/// <summary>
		/// Indicates if any of the parallel states threw an exception
		/// </summary>
		private bool AnyErrorsOccured()
		{
			return stateExceptions.Any();
		}

		/// <summary>
		/// Executes a state, keeping track on nr of states finished & saving exceptions when they occur.
		/// </summary>
		private void ExecuteParallelState(IState state, IObserver<IResponse> observer)
		{
			stateContext.Log.Trace($"Entering");
			state.Execute(stateContext).Subscribe(
				x =>
				{
					lock (lockObject)
					{
						observer.OnNext(x);
					}
				},
				(Exception x) =>
				{
					// Callbacks from different tasks change the counter and the error list, so
					// both are touched only under this lock.
					lock (lockObject)
					{
						// A failed state still counts as finished; the error is reported only once
						// every state has ended, so one observer error covers all failures.
						statesRemaining--;
						//no questions will be sent to the client from the parallel states.
						//errors on that junction will be propagtated eventually to the state Machine.
						stateExceptions.Add(x);
						
						if (AllStatesCompleted())
						{
							ReportErrors(observer);
						}
					}
				},
				() =>
				{
					lock (lockObject)
					{
						statesRemaining--;

						// Only the last state to finish decides the outcome; earlier ones just
						// lower the counter.
						if (!AllStatesCompleted())
						{
							return;
						}

						if (AnyErrorsOccured())
						{
							stateContext.Log.Trace($"[{LoggingRules.StateExiting}] {Name} NOK");
							ReportErrors(observer);
							return;
						}

						stateContext.Log.Trace($"[{LoggingRules.StateExiting}] {Name} OK");
						ReportFullProgress(observer);
						stateContext.SetState(nextState);
						stateContext.OnCompletedAction();
						observer.OnCompleted();
					}
				});
			stateContext.Log.Trace($"Leaving");
		}

		private static void ReportFullProgress(IObserver<IResponse> observer)
		{
			observer.OnNext(new ProgressResponse(ProgrammingState.PayloadDataCollectionInProgress, 100));// ParallelState is 100% complete
		}

		private void ReportErrors(IObserver<IResponse> observer)
		{
			// All collected errors go to the context together, and the flow moves to the
			// technician-rejected state for any failure.
			stateContext.OnErrorActions(stateExceptions, ProgrammingFlowState.TechnicianRejectedNewEcu);
			observer.OnError(new ParallelExecutionException(stateExceptions));
		}
	}
}
