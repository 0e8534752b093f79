/*
 * Orders software from product services for the operation described in the shared state data, then
 * picks where the programming flow goes next. Execute makes the call when the observable is
 * subscribed to and keeps the context in a field that every helper method reads. If the call
 * fails, the state tries to unlock the chassis with the same job id, then reports an error and
 * moves the flow to ErrorState. If the response says the changes are committed or the software is
 * the same, the state completes and sets ErrorState. Any other response is stored in the state
 * data and decides the next state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
	/// <summary>
	/// State to call Order Software.
	/// </summary>
	internal class OrderSoftwareState : IState
	{
		private IProgrammingStateContext stateContext;
		/// <summary>
		/// Starts as the constructor value. During a run, the node and parameter check may
		/// overwrite it, and the new value stays on this instance for any later Execute.
		/// </summary>
		private ProgrammingFlowState nextState;
		public string Name { get { return "OrderSoftwareState"; } }

		public bool IsRestorable()
		{
			return false;
		}

		public ProgrammingState GetProgrammingState()
		{
			return ProgrammingState.CampaignRetrievalInProgress;
		}

		public OrderSoftwareState(ProgrammingFlowState nextState = ProgrammingFlowState.CampaignSolverState)
		{
			this.nextState = nextState;
		}

		/// <inheritdoc />
		public IObservable<IResponse> Execute(IStateContext context)
		{
			return Observable.Create<IResponse>(async observer =>
			{
				// Stored in the field because every helper below reads stateContext, so it must be
				// set before any of them runs.
				stateContext = context as IProgrammingStateContext;

				if (stateContext == null)
				{
					observer.OnError(new Exception("IStateContext should be of type IProgrammingStateContext"));
					return Disposable.Empty;
				}

				stateContext.Log.Trace($"[{LoggingRules.StateEntering}] {Name}");
				string operationDescription = $"[{string.Join(", ", stateContext.StateData.OperationDefinitions.GetOperationParams().Select(x => x.ToString()))}]";
				// A fresh id is made for each run. It goes to the order call and to the unlock
				// report on failure, and it is kept in OrderSoftwareData.
				string jobId = Guid.NewGuid().ToString();
				OrderSoftwareResponse orderResponse;
				try
				{
					stateContext.Log.Debug($"Order software request {operationDescription} is sent to ProductServices");
					orderResponse = await OrderSoftware(jobId);
				}
				catch (Exception e)
				{
					// The unlock comes before the error is reported. UnlockChassis only logs its
					// own failures, so the error handling still runs.
					await UnlockChassis(jobId, stateContext.Product);
					HandleOrderSoftwareStateException(observer, operationDescription, e);
					return Disposable.Empty;
				}

				try
				{
					// Checked inside the try, so a null response or any exception from here on
					// takes the permanent-error path with TechnicianRejectedNewEcu. When either
					// flag is set, the state finishes without storing the response and without
					// calling OnCompletedAction.
					if (orderResponse.ChangesCommitted || orderResponse.IsSWSame)
					{
						return OrderSoftwareStateHandleChangesCommited(observer);
					}
					SaveOrderSoftwareDataInCache(orderResponse, jobId);
					HandleOrderSoftwareIsRetrievedSuccessfull(observer);
				}
				catch (Exception e)
				{
					HandleExceptionAfterSuccessfulOrderSoftware(observer, e);
					return Disposable.Empty;
				}
				
				return Disposable.Empty;
			});
		}

		private async Task UnlockChassis(string jobId, Product product)
		{
			try
			{
				// Sends a status of false with this job id to release the chassis. Exceptions are
				// logged as a warning and not rethrown.
				await stateContext.ProductServices.ReportProgrammingChanges(new Nams.ReportProgrammingChanges.ProgrammingStatus(false, jobId), product);
			}
			catch (Exception e)
			{
				stateContext.Log.Warn($"Unable to unlock chassis. {e}");
			}
		}

		private void HandleExceptionAfterSuccessfulOrderSoftware(IObserver<IResponse> observer, Exception ex)
		{
			OrderSoftwarePermanentException orderSoftwarePermanentException = new OrderSoftwarePermanentException("Exception occured after successful OrderSoftware", ex);
			stateContext.OnErrorAction(orderSoftwarePermanentException, ProgrammingFlowState.TechnicianRejectedNewEcu);
			observer.OnError(orderSoftwarePermanentException);
		}

		private void SaveOrderSoftwareDataInCache(OrderSoftwareResponse orderSoftwareResponse, string jobId)
		{
			var nodesFromOrderSoftware = orderSoftwareResponse.SoftwarePackages?.Select(n => n.Node);

			stateContext.StateData.Nodes = GetNodesFromOrderSoftware(nodesFromOrderSoftware);
			stateContext.StateData.OrderSoftwareData =
				new OrderSoftwareData(orderSoftwareResponse, jobId);
			stateContext.Log.Debug("Order software response is received from ProductServices");
		}

		private void HandleOrderSoftwareIsRetrievedSuccessfull(IObserver<IResponse> observer)
		{
			ReportFullProgress(observer);
			// Runs before SetState, so SetState uses the nextState value this check may have
			// changed.
			OrderSoftwareStateHandleNoNodesOrUnpackagedParameters();
			stateContext.Log.Trace($"[{LoggingRules.StateExiting}] {Name} OK");
			stateContext.SetState(nextState);
			stateContext.OnCompletedAction();
			observer.OnCompleted();
		}

		private void HandleOrderSoftwareStateException(IObserver<IResponse> observer, string campaignDescription, Exception ex)
		{
			var exception = new OrderSoftwareException("An error occurred while ordering software " + campaignDescription + ". See inner exception for more details.", ex);

			stateContext.Log.Error($"Received error response from order software request: {exception}");
			stateContext.Log.Trace($"[{LoggingRules.StateExiting}] {Name} NOK");

			stateContext.OnErrorAction(exception, ProgrammingFlowState.ErrorState);
			observer.OnError(exception);
		}

		private void OrderSoftwareStateHandleNoNodesOrUnpackagedParameters()
		{
			// If there are no nodes and no parameters, the next state is ErrorState. If there are
			// no nodes but some parameters, it is ParameterProgrammingState. If there is any node,
			// the constructor value stays.
			if (!stateContext.StateData.Nodes.Any() && !stateContext.StateData.OrderSoftwareData.Parameters.Any())
			{
				stateContext.Log.Debug("Order software response with no nodes to program and no unpackage parameters is received");
				nextState = ProgrammingFlowState.ErrorState;
				return;
			}

			if (!stateContext.StateData.Nodes.Any())
			{
				stateContext.Log.Debug("Order software response with no nodes to program is received");
				nextState = ProgrammingFlowState.ParameterProgrammingState;
			}
		}

		private async Task<OrderSoftwareResponse> OrderSoftware(string jobId)
		{
			return await stateContext.ProductServices.OrderSoftware(
				new Operation(stateContext.StateData.OperationDefinitions.OperationType,
				 			stateContext.StateData.OperationDefinitions.GetOperationParams()),
				stateContext.Product, stateContext.StateData.OperationDefinitions.RequestedNodes, jobId);
		}

		private List<Node> GetNodesFromOrderSoftware(IEnumerable<Node> nodesFromOrderSoftware)
		{
			if (nodesFromOrderSoftware == null)
			{
				return new List<Node>();
			}

			// Keeps the product's own Node objects whose NodeId appears in the response, in
			// product order. For example, product nodes A, B, C and response nodes B, D give [B],
			// and D is dropped.
			return stateContext.Product.Nodes
				.Where(node => nodesFromOrderSoftware.Any(n => n.NodeId.Equals(node.NodeId)))
				.ToList();
		}

		private IDisposable OrderSoftwareStateHandleChangesCommited(IObserver<IResponse> observer)
		{
			stateContext.Log.Trace("Order software response with IsSWSame or CommitedChanged");
			stateContext.Log.Trace($"[{LoggingRules.StateExiting}] {Name} OK");
			// The flow moves to ErrorState even though the observer then completes without an
			// error.
			stateContext.SetState(ProgrammingFlowState.ErrorState);
			ReportFullProgress(observer);
			observer.OnCompleted();
			return Disposable.Empty;
		}

		/// <inheritdoc />
		public void Unsubscribe()
		{
		}
		private void ReportFullProgress(IObserver<IResponse> observer)
		{
			observer.OnNext(new ProgressResponse(ProgrammingState.CampaignRetrievalInProgress, 100));// OrderSoftwareState is 100% complete
		}
	}
}
