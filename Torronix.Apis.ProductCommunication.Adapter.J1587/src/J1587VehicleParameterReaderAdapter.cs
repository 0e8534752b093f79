/*
 * Runs a J1587 vehicle parameter request and exposes its outcome as an observable stream of
 * responses. ExecuteAsync first looks in the cache, unless a forced read-out is requested and only
 * for requests whose single PID filter contains 237. A cache hit replays the stored results or
 * errors, completes the stream and skips the live request. Otherwise it hooks the request's
 * progress and completion events, starts the request, and returns this adapter's stream filtered
 * to IResponse. Progress events push converted parameter batches; the completion event feeds the
 * optional raw-results subject, writes the cache, emits per-parameter errors and completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Cache;
using Torronix.Apis.Logging;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
	/// <summary>
	/// Progress reporting, OnNext, OnError and OnCompleted come from AdapterBase; this class only
	/// translates request events into those calls.
	/// </summary>
	internal sealed class J1587VehicleParameterReaderAdapter : AdapterBase<IVehicleParameterReaderAdapter>, IVehicleParameterReaderAdapter
	{
		private const string NullValueNotAllowed = "Null value not allowed!";

		/// <summary>
		/// Makes Dispose idempotent so subscriptions and the base are released once.
		/// </summary>
		private bool alreadyDisposed;
		private readonly ILog log;
		/// <summary>
		/// Optional; on completion it gets the raw results followed by OnCompleted, or OnError if
		/// the request failed.
		/// </summary>
		private readonly ISubject<IParameterResults> apciSubject;
		/// <summary>
		/// Candidate nodes that ConvertParameter matches against each parameter's source ids; never
		/// null after construction.
		/// </summary>
		private readonly List<Node> sourceNodes;
		private readonly ICache cache;
		/// <summary>
		/// Only bypasses the cache read; completed results are still written to the cache.
		/// </summary>
		private readonly bool forcedReadOut;
		/// <summary>
		/// Both subscriptions are replaced on every SetupSubscriptions call and released in
		/// Dispose.
		/// </summary>
		private IDisposable progressSubscription;
		private IDisposable completedSubscription;

		internal readonly IVehicleParameterRequest parameterRequest;

		// ReSharper disable once TooManyDependencies
		internal J1587VehicleParameterReaderAdapter(
			ILog log,
			IVehicleParameterRequest request,
			ISubject<IResponse> subject,
			Guid identifier,
			Guid correlationId,
			ProgressStatus progress,
			bool forcedReadOut,
			ICache cache = null,
			List<Node> sourceNodes = null)
			: base(subject, progress)
		{
			// Only the request is mandatory; the other dependencies may be absent.
			this.parameterRequest = request ?? throw new ArgumentNullException(NullValueNotAllowed + ". request is null");
			this.log = log;
			this.forcedReadOut = forcedReadOut;
			this.Identifier = identifier;
			this.CorrelationId = correlationId;
			this.cache = cache;
			// Substituting an empty list means conversion finds no matching nodes instead of
			// failing.
			this.sourceNodes = sourceNodes ?? new List<Node>();
		}

		/// <summary>
		/// Chains to the first constructor, which leaves apciSubject unset, then stores the
		/// subject.
		/// </summary>
		internal J1587VehicleParameterReaderAdapter(
			ILog log,
			IVehicleParameterRequest request,
			ISubject<IResponse> subject,
			Guid identifier,
			Guid correlationId,
			ProgressStatus progress,
			bool forcedReadOut,
			ISubject<IParameterResults> apciSubject = null,
			ICache cache = null,
			List<Node> sourceNodes = null) : this(log, request, subject, identifier, correlationId, progress, forcedReadOut, cache, sourceNodes)
		{
			this.apciSubject = apciSubject;
		}

		public Protocols Protocol =>
			Protocols.J1587;

		public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
		{
			log.Trace("Entering");
			// On a cache hit the responses have already been pushed and the stream completed.
			if (!forcedReadOut && FoundAndPropagatedFromCache())
			{
				// Callers get null, not an observable, when the result came from the cache.
				return null;
			}

			// Handlers must be attached before the request starts, or early progress and
			// completion events would be lost.
			this.SetupSubscriptions();
			try
			{
				log.Trace($"[{LoggingRules.ParameterRequest}] J1587ParameterReaderAdapter");

				// Does not wait for results; they arrive later through the events wired above.
				parameterRequest.ExecuteAsync();
			}
			catch (Exception ex)
			{
				this.log.Error("Failed to execute parameter reader");
				// A synchronous start failure is reported on the stream, and the observable is
				// still returned.
				this.OnError(ex.GetExceptionFromApciError());
			}

			log.Trace("Leaving");

			return this.AsObservable().OfType<IResponse>();

		}

		/// <summary>
		/// The list is copied first, then each item is converted with the adapter's source nodes.
		/// </summary>
		private IReadOnlyList<Domain.Parameters.Parameter> GetParameterResults(IList<IParameter> apciParameters)
		{
			return apciParameters
				.ToList()
				.Select(ConvertParameter).ToList();
		}

		private void AddItemToCache(IParameterResults parameterResult)
		{
			if (this.cache is null)
			{
				return;
			}

			// Only a single PID filter that includes PID 237 is cached, always under one fixed
			// key.
			if (!(this.parameterRequest.Filter is SingleExpression<IParameterFilter> filter)) return;
			if (!(filter.FilterObject is PidFilter pidFilter && pidFilter.Pids.Contains(237))) return;

			var cacheKey = "PID237";

			this.log.Trace("Add parameter to cache");
			this.cache.AddItem(cacheKey, parameterResult);
		}

		private bool FoundAndPropagatedFromCache()
		{
			if (!(this.cache is null))
			{
				if (!(this.parameterRequest.Filter is SingleExpression<IParameterFilter> filter)) return false;
				if (!(filter.FilterObject is PidFilter pidFilter && pidFilter.Pids.Contains(237))) return false;
				var cacheKey = "PID237";

				var parameterResult = this.cache.GetItem<IParameterResults>(cacheKey);

				// A miss lets ExecuteAsync fall through to the live request.
				if (parameterResult == null) { return false; }

				// Stored errors are replayed as one ParameterErrorResponse per key, then progress
				// is forced to 100.
				if (parameterResult.Errors != null && parameterResult.Errors.Any())
				{
					var exceptions = new ApciConverterExtensions().GetParameterResultExceptions(parameterResult);

					foreach (var exception in exceptions)
					{
						this.log.Trace("Parameter return from cache with error");
						this.OnNext(new ParameterErrorResponse(exception.Key, exception.Value));
					}

					this.ProgressStatus.UpdateProgress(100);
				}
				else
				{
					this.log.Trace("Parameter return from cache ");
					var parameters = this.GetParameterResults(parameterResult.ToList());
					if (parameters != null)
					{
						this.OnNext(new J1587ParameterReaderResponse(parameters));
						this.ProgressStatus.UpdateProgress(100);
					}
				}

				// Both branches end the stream here, before ExecuteAsync returns.
				this.OnCompleted();
				return true;
			}

			return false;
		}

		protected override void Dispose(bool isCallerDisposeMethod)
		{
			if (this.alreadyDisposed)
			{
				return;
			}

			this.alreadyDisposed = true;
			this.progressSubscription?.Dispose();
			this.completedSubscription?.Dispose();

			// Always passes true to the base, whatever the argument was.
			base.Dispose(true);
		}

		private void SetupSubscriptions()
		{
			// Disposing the old subscriptions detaches their handlers, so a repeated call does not
			// emit duplicates.
			this.progressSubscription?.Dispose();
			this.completedSubscription?.Dispose();

			// progress
			this.progressSubscription = Observable.
				FromEventPattern<ParameterRequestProgressChangedEvent, IParameterRequestProgressChangedArgs>(h => this.parameterRequest.ProgressChanged += h, h => this.parameterRequest.ProgressChanged -= h)
				.Subscribe(x =>
					{
						// Failures inside the handler go to the stream as errors instead of
						// propagating into the request's event raiser.
						try
						{
							// parameter progress needed to track the current progress among all nodes
							var update = this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage);

							// Logs only when UpdateProgress reports true for this percentage.
							if (update)
							{
								this.log.Trace($"[{LoggingRules.ParameterResult}] Percentage: {x.EventArgs.ProgressPercentage}");
							}

							// A progress event may carry a partial batch; each non-null batch
							// becomes its own response.
							if (x.EventArgs.Parameters != null)
							{
								var parameters = this.GetParameterResults(x.EventArgs.Parameters);

								this.log.Debug($"Received {parameters.Count} parameters: [{string.Join(" ,", parameters.Select(y => y.ParameterCode))}]");

								this.OnNext(new J1587ParameterReaderResponse(parameters));
							}
						}
						catch (Exception ex)
						{
							this.log.Error($"Failed to get parameter results. {ex}");
							this.OnError(ex);
						}
					},
					x => this.OnError(x)
				);

			// progress completed
			this.completedSubscription = Observable.FromEventPattern<ParameterRequestAsyncCompletedEvent, IParameterRequestAsyncCompletedArgs>(h => this.parameterRequest.AsyncOpCompleted += h, h => this.parameterRequest.AsyncOpCompleted -= h)
				.Subscribe(x =>
					{
						// A completion error ends the stream and the raw-results subject, and
						// nothing is cached.
						if (x.EventArgs.Error != null)
						{
							this.log.Error("APCI return Error on completed event");
							this.log.Trace($"[{LoggingRules.ParameterRequestCompleted}] J1587VehicleParameterReaderAdapter Error");
							// Each subscriber gets its own exception built from the same APCI
							// error.
							this.apciSubject?.OnError(x.EventArgs.Error.GetExceptionFromApciError());
							this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
							return;
						}

						// Raw results reach the subject before the cache and the error responses.
						this.apciSubject?.OnNext(x.EventArgs.ParameterResults);
						this.apciSubject?.OnCompleted();
						this.AddItemToCache(x.EventArgs.ParameterResults);

						// Each entry in the results' error set becomes its own error response
						// before completion.
						if (x.EventArgs.ParameterResults.Errors != null && x.EventArgs.ParameterResults.Errors.Any())
						{
							var extensions = new ApciConverterExtensions();
							var exceptions = extensions.GetParameterResultExceptions(x.EventArgs.ParameterResults);

							foreach (var exception in exceptions)
							{
								this.OnNext(new ParameterErrorResponse(exception.Key, exception.Value));
								// by default, onwards CSDK2.0 all the exception related to adapter connection should be throwable to the consumer
								if (exception.Value is AdapterConnectionException)
								{
									this.OnError(exception.Value);
								}
							}
						}

						this.log.Trace($"[{LoggingRules.ParameterRequestCompleted}] J1587VehicleParameterReaderAdapter");
						this.OnCompleted();
					},
					x => this.OnError(x)
				);
		}

		private Domain.Parameters.Parameter ConvertParameter(IParameter apciParameter)
		{
			// Keeps nodes whose id, converted to a byte, equals the Mid of any Tea2 source id of
			// the parameter; for example, node id 128 matches a source with Mid 128. Parameters
			// with null SourceNodes match no node. An id that does not fit a byte makes
			// Convert.ToByte throw, which the progress handler turns into OnError.
			return new ParameterParsing().ConvertFromApci(apciParameter, this.sourceNodes?.Where(node => apciParameter.SourceNodes != null && apciParameter.SourceNodes.OfType<ITea2NodeId>()
				.Any(sourceNode => sourceNode.Mid == Convert.ToByte(node.NodeId.Id))));
		}
	}
}
