/*
 * Runs a kit installation as a chain of scheduler activities and republishes the outcome on one
 * observable stream. ExecuteAsync sends a node reader request, whose partial results build up
 * until it completes. The collected nodes and the kit number then go to the product services order
 * call. The kit parameters it returns, merged with the tunable ones, go out as a parameter writer
 * request. That request's responses drive progress, key cycling, reporting of programming and
 * parameter changes, and the final completion or error. Fields such as kitParameters,
 * orderSoftwareResponse and programmingStatus carry state between stages, and both scheduler
 * subscriptions are released when the outgoing stream completes or errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    public class ParameterWriterKit: IParameterWriterKit
    {
        /// <summary>
        /// Outgoing stream that every stage reports to; its terminal events dispose both scheduler
        /// subscriptions through the hook set up in the constructor.
        /// </summary>
        private readonly ISubject<IResponse> subject;
        private readonly IActivityScheduler scheduler;
        /// <summary>
        /// Starts as a placeholder with no parameters and is replaced by ParameterWriterKitRequest;
        /// the writer handler reads this field each time a response arrives, so responses are
        /// matched against the latest request.
        /// </summary>
        private ParameterWriterRequest parameterWriterKitRequest;
        private NodeReaderRequest nodeReaderRequest;
        private readonly ILog log;
        private readonly Apis.ClientServices.IProductServices productServices;
        private readonly string operation;
        private readonly Product product;
        private readonly string partnerId;
        private readonly Guid id;
        /// <summary>
        /// Becomes true once any successful J1587 write result is seen and never goes back to
        /// false, so it asks for key cycling at completion.
        /// </summary>
        private bool useEcuKeyOffOnReset;
        private readonly List<Parameter> tunableParameters;
        /// <summary>
        /// Stays null until the order software parameters arrive or the kit-already-applied path
        /// sets it to an empty list; the kit error checks read it.
        /// </summary>
        private List<Parameter> kitParameters;
        private OrderSoftwareResponse orderSoftwareResponse;
        /// <summary>
        /// Set to true when execution starts and to false when a non-missing error arrives for a
        /// kit parameter; at completion it picks between OnCompleted and KitFailedException.
        /// </summary>
        private bool programmingStatus;
        /// <summary>
        /// Created once per instance, so the order call and every programming report refer to the
        /// same job.
        /// </summary>
        private readonly string jobId;
        private List<Node> receivedNodeResults = new List<Node>();
        private IDisposable nodeReaderSubscription;
        private IDisposable parameterWriterKitSubscription;

        public ParameterWriterKit(IActivityScheduler scheduler, string partnerId, string operation, List<Parameter> tunableParameters, Guid id,
                                    ILog log, Apis.ClientServices.IProductServices productServices, Product product)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            subject = new Subject<IResponse>();
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.productServices = productServices ?? throw new ArgumentNullException(nameof(productServices));
            this.product = product ?? throw new ArgumentNullException(nameof(product));
            this.operation = operation;
            this.partnerId = partnerId;
            this.id = id;
            // Only operation and partnerId may be null; operation later becomes the "KitNo" value
            // sent to the order call.
            this.tunableParameters = tunableParameters ?? throw new ArgumentNullException(nameof(tunableParameters));
            // One progress status instance is shared by the initial node reader and writer
            // requests.
            var progressStatus = new ProgressStatus();
            nodeReaderRequest = new NodeReaderRequest(new NodePropertyMetadata(NodeProperties.NodeId),
                new NodeFilterMetadata<List<NodeId>>(new List<NodeId>()) ,Guid.NewGuid(), progressStatus, log, false);
            parameterWriterKitRequest = new ParameterWriterRequest(new List<Parameter>(), partnerId, id, progressStatus, log);
            jobId = Guid.NewGuid().ToString();
            // The no-op OnNext only hooks the terminal events, so an error and a completion both
            // release the scheduler subscriptions.
            subject.Subscribe(_ => { }, _ => ReleaseSubscriptions(), ReleaseSubscriptions);
        }

        /// <summary>
        /// Null-conditional because the stream can end before the writer subscription has been
        /// created.
        /// </summary>
        private void ReleaseSubscriptions()
        {
            nodeReaderSubscription?.Dispose();
            parameterWriterKitSubscription?.Dispose();
        }

        /// <summary>
        /// Same as the main constructor, but with a fresh id.
        /// </summary>
        public ParameterWriterKit(IActivityScheduler scheduler, string partnerId, string operation, List<Parameter> tunableParameters,
            ILog log, Apis.ClientServices.IProductServices productServices, Product product)
            : this(scheduler, partnerId, operation, tunableParameters, Guid.NewGuid(), log, productServices, product) { }


        /// <summary>
        /// AsObservable hides the subject, so consumers can observe but cannot push events into it.
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Returns without waiting for any stage. If the scheduler does not implement IExecutable,
        /// no request is sent and the stream stays silent. Exceptions raised here are logged and
        /// rethrown to the caller rather than sent to the stream.
        /// </summary>
        public void ExecuteAsync()
        {
            try
            {
                log.Trace("Entering");
                log.Trace($"[{LoggingRules.ActivityStarted}] NodeReaderParameterKit");
                // Subscribes before the request is executed, so responses raised during execution
                // are not missed.
                SubscribeToNodeReader();
                (scheduler as IExecutable<IRequest, IResponse>)?.ExecuteAsync(nodeReaderRequest);
                // Set before any writer response can clear it.
                programmingStatus = true;
                // Both subscriptions stay attached to the same scheduler until this object's
                // stream ends, so each handler filters on its own request's correlation id.
                SubscribeToParameterWriterKit();
                log.Trace("Leaving");
            }
            catch (Exception ex)
            {
                log.Error($"Received exception in {nameof(ExecuteAsync)}: {ex}");
                throw;
            }
        }

        private void SubscribeToNodeReader()
        {
            // The same list instance is captured by the handler and stored in receivedNodeResults,
            // so the completion step reads what the handler collected.
            List<Node> nodeResults = new List<Node>();
            receivedNodeResults = nodeResults;
            // The handler is async, so on completion it returns to the scheduler at its first
            // await while the order call runs.
            nodeReaderSubscription = scheduler.Subscribe(
                    onNext: async x =>
                    {
                        try
                        {
                            log.Trace($"Received response from node reader: {x}");
                            // Correlation id is checked first. Progress and error responses are
                            // then forwarded without an identifier check, while results and
                            // completion must also match the request identifier.
                            if (x.CorrelationId.Equals(nodeReaderRequest.CorrelationId))
                            {
                                if (x is ProgressResponse progressResponse)
                                {
                                    log.Trace($"[{LoggingRules.ActivityProgress}] Received {nameof(ProgressResponse)} from node reader request: {progressResponse.Progress}");
                                    subject.OnNext(progressResponse);
                                }
                                else if (x is ErrorResponse errorResponse)
                                {
                                    log.Error($"Received error response from node reader request: {errorResponse.Error}");
                                    // A node reader error ends this object's stream, and the
                                    // subscription hook then releases both subscriptions.
                                    subject.OnError(errorResponse.Error);
                                }
                                else if (x.Identifier.Equals(nodeReaderRequest.Identifier))
                                {
                                    // The count is used only for logging; the nodes themselves
                                    // come from the shared list.
                                    if (x is CompletedResponse)
                                        await HandleNodeReaderCompletedResponse(nodeResults.Count);
                                    else
                                    {
                                        // Partial node reader results accumulate in a list shared
                                        // by every call of this handler, and the order software
                                        // call sends that list once the reader completes.
                                        nodeResults.AddRange((x as NodeReaderResponseBase)?.NodeResults ?? Enumerable.Empty<Node>());
                                        log.Trace("Received response from node reader request: [" + string.Join(", ", nodeResults.Select(node => node.NodeId.Id).ToList()) + "]");
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            log.Error($"Received exception in {nameof(SubscribeToNodeReader)}: {exception}");
                            throw;
                        }
                    },
                    onError: x =>
                    {
                        // An error on the scheduler stream itself also ends this object's stream.
                        log.Error($"Received error response from node reader nodeReaderRequest: {x}");
                        subject.OnError(x);
                    }
                );
        }

        /// <summary>
        /// Builds a StandardInstallKit operation keyed by the kit number and awaits the order call.
        /// Client service failures go to HandleClientServicesException, where kit-already-applied
        /// can still continue with the tunable parameters; any other failure ends the stream. Only
        /// a successful call reaches the writer step.
        /// </summary>
        private async Task HandleNodeReaderCompletedResponse(int receivedNodeCount)
        {
            log.Trace($"Node reader request for Parameter writer Kit completed." +
                $"{receivedNodeCount} received nodes");
            log.Trace($"[{LoggingRules.ActivityCompleted}] NodeReaderParameterKit.");
            Dictionary<string, string> parameter;
            try
            {
                // The nodes collected by the node reader are sent to the order call.
                List<Node> nodeResults = receivedNodeResults;
                log.Trace($"[{LoggingRules.ServiceCallStarted}] OrderSoftware");
                parameter = new Dictionary<string, string> { { "KitNo", operation } };
                orderSoftwareResponse = await productServices.OrderSoftware(new Operation(OperationType.StandardInstallKit, parameter), product, nodeResults, jobId);
            }
            catch (Apis.ClientServices.ClientServicesException clientServicesEx)
            {
                HandleClientServicesException(clientServicesEx);
                return;
            }
            catch (Exception ex)
            {
                SendOnError(ex);
                return;
            }
            finally
            {
                // Logged in finally, so the service call is marked completed on failure too.
                log.Trace($"[{LoggingRules.ServiceCallCompleted}] OrderSoftware");
            }
            ParameterWriterRequest();
        }

        private void SubscribeToParameterWriterKit()
        {
            // These lists are captured by the OnNext closure and build up across every writer
            // result until the completed response uses them.
            List<string> writtenParameters = new List<string>();
            List<Parameter> parametersToReport = new List<Parameter>();
            parameterWriterKitSubscription = scheduler.Subscribe(ParameterWriterKitOnNext(writtenParameters, parametersToReport), ParameterWriterKitOnError());
        }

        private Action<Exception> ParameterWriterKitOnError()
        {
            // Failed programming is reported only when an order response exists, so the
            // kit-already-applied path skips that report before the stream errors.
            return async x =>
            {
                log.Error($"Received error response from parameter writer request for Kit: {x}");
                if (orderSoftwareResponse != null)
                {
                    await ReportProgrammingChanges(false, jobId);
                }
                subject.OnError(x);
            };
        }

        private Action<IResponse> ParameterWriterKitOnNext(List<string> writtenParameters, List<Parameter> parametersToReport)
        {
            return async x =>
            {
                // Responses from the node reader or any other request are ignored here by
                // correlation id.
                if (!x.CorrelationId.Equals(parameterWriterKitRequest.CorrelationId)) return;
                if (x is ProgressResponse progressResponse)
                {
                    log.Trace($"[{LoggingRules.ActivityProgress}] Received {nameof(ProgressResponse)} from parameter writer kit request: {progressResponse.Progress}");
                    subject.OnNext(progressResponse);
                    return;
                }
                else if (x is ErrorResponse errorResponse)
                {
                    await HandleErrorResponseForParameterWriterKit(errorResponse);
                    return;
                }
                else if (x is ParameterErrorResponse parameterErrorResponse)
                {
                    log.Warn($"Received parameter error response from parameter writer request for Kit: {parameterErrorResponse.ErrorCode} with error: {parameterErrorResponse.ParameterError}");
                    // Missing-parameter errors for kit parameters are ignored. Other errors for
                    // kit parameters mark the kit failed but let writing continue. Errors for any
                    // other parameter fall through to the identifier check and are forwarded by
                    // the default case.
                    if (IsMissingParameterException(parameterErrorResponse))
                        return;
                    if (IsErrorResponseForKitParameter(parameterErrorResponse))
                    {
                        programmingStatus = false;
                        return;
                    }
                }
                // Only responses carrying the current writer request's identifier reach the result
                // handling below.
                if (!x.Identifier.Equals(parameterWriterKitRequest.Identifier)) return;
                switch (x)
                {
                    case CompletedResponse _:
                        await HandleParameterWriterKitCompletedResponse(parametersToReport);
                        break;
                    case ParameterWriterResponseBase result:
                        HandleParameterWriterResponseForParameterWriterKit(writtenParameters, parametersToReport, result);
                        break;
                    default:
                        // Response types this class does not handle, including parameter errors
                        // for non-kit codes, are passed through unchanged.
                        subject.OnNext(x);
                        break;
                }
            };
        }

        private bool IsMissingParameterException(ParameterErrorResponse errorResponse)
        {
            // Also requires a kit parameter, so missing tunable parameters are not ignored by this
            // check.
            return errorResponse.ParameterError is MissingParameterException && IsErrorResponseForKitParameter(errorResponse);
        }

        private bool IsErrorResponseForKitParameter(ParameterErrorResponse errorResponse)
        {
            // Matches the kit parameter codes against the error code; on the kit-already-applied
            // path the list is empty, so this is always false.
            return kitParameters.Any(p => p.ParameterCode == errorResponse.ErrorCode);
        }

        /// <summary>
        /// Unlike the scheduler error handler, this reports failed programming even when no order
        /// response exists. It then ends the stream with the response's error.
        /// </summary>
        private async Task HandleErrorResponseForParameterWriterKit(ErrorResponse response)
        {
            log.Error($"Received error response from parameter write parameterWriterRequest for Kit: {response.Error}");
            log.Trace($"[{LoggingRules.ServiceCallStarted}] ReportProgrammingChanges");
            await ReportProgrammingChanges(false, jobId);
            log.Trace($"[{LoggingRules.ServiceCallCompleted}] ReportProgrammingChanges");
            log.Trace($"[{LoggingRules.ActivityCompleted}] ParameterWriterKit");
            subject.OnError(response.Error);
            return;

        }

        private void HandleParameterWriterResponseForParameterWriterKit(List<string> writtenParameters, List<Parameter> parametersToReport, ParameterWriterResponseBase result)
        {
            writtenParameters.AddRange(result.Parameters);
            parametersToReport.AddRange(result.ParametersToReport);
            // The OR keeps an earlier success: a successful J1587 result followed by an
            // unsuccessful one leaves the flag true.
            useEcuKeyOffOnReset =
                result is J1587ParameterWriterResult { Successful: true } ||
                useEcuKeyOffOnReset;
        }

        /// <summary>
        /// Key cycling is signalled first. Without an order response, only the parameter changes
        /// are reported before completing. Otherwise the programming status and the parameter
        /// changes are reported, and then the stream completes or fails with KitFailedException,
        /// depending on programmingStatus.
        /// </summary>
        private async Task HandleParameterWriterKitCompletedResponse(List<Parameter> parametersToReport)
        {
            log.Trace("Parameter writer Kit parameterWriterRequest completed.");
            if (useEcuKeyOffOnReset)
            {
                subject.OnNext(new KeyCyclingResponse());
            }

            if (orderSoftwareResponse == null)
            {
                await ReportParameterChanges(parametersToReport);
                subject.OnCompleted();
                return;
            }

            log.Trace($"[{LoggingRules.ServiceCallStarted}] ReportProgrammingChanges");
            await ReportProgrammingChanges(programmingStatus, jobId);
            log.Trace($"[{LoggingRules.ServiceCallCompleted}] ReportProgrammingChanges");

            log.Trace($"[{LoggingRules.ServiceCallStarted}] ReportParameterChanges");
            await ReportParameterChanges(parametersToReport);
            log.Trace($"[{LoggingRules.ServiceCallCompleted}] ReportParameterChanges");
            log.Trace($"[{LoggingRules.ActivityCompleted}] ParameterWriterKit");
            if (!programmingStatus)
            {
                log.Error("Parameter writer Kit failed. Some parameters could not be updated.");
                subject.OnError(new KitFailedException("Parameter writer Kit failed. Some parameters could not be updated"));
            }
            else
            {
                log.Trace("Parameter writer Kit completed. All parameters were updated succesfully.");
                subject.OnCompleted();
            }
        }

        private void HandleClientServicesException(ClientServices.ClientServicesException clientServiceSevicesEx)
        {
           // Only a kit-already-applied inner exception is turned into a warning; every other
           // client service failure ends the stream.
           if (clientServiceSevicesEx.InnerException is Nams.Exceptions.KitAlreadyAppliedException kitAlreadyAppliedException)
           {
               subject.OnNext(new WarningResponse(kitAlreadyAppliedException));
               if (tunableParameters.Any())
               {
                   // An empty kit list keeps the kit error checks from matching while only the
                   // tunable parameters are written.
                   kitParameters = new List<Parameter>();
                   ParameterWriterKitRequest(tunableParameters);
               }
               else
               {
                   // With nothing tunable to write, the stream completes right after the warning.
                   subject.OnCompleted();
               }
           }
           else
               SendOnError(clientServiceSevicesEx);
        }

        private void SendOnError(Exception ex)
        {
            log.Error($"Received error response from order software request: {ex}");
            subject.OnError(ex);
        }

        private void ParameterWriterRequest()
        {
            // Writing goes ahead only when the order reports uncommitted changes and at least one
            // parameter; an empty list or already committed changes end the stream with an error.
            if (!orderSoftwareResponse.ChangesCommitted && orderSoftwareResponse.Parameters.Any())
            {
                log.Info($"Received order software has {orderSoftwareResponse.Parameters.Count} parameters to program. Tunable parameters: {tunableParameters?.Count}");

                kitParameters = orderSoftwareResponse.Parameters;
                var parameters = new List<Parameter>();
                parameters.AddRange(kitParameters);

                // Tunable parameters are added after the kit ones unless List.Contains finds an
                // equal Parameter. For example, kit [A, B] and tunables [B, C] give [A, B, C] when
                // both B entries are equal.
                foreach (var parameter in tunableParameters)
                {
                    if (!parameters.Contains(parameter))
                        parameters.Add(parameter);
                }

                ParameterWriterKitRequest(parameters);
            }
            else
            {
                log.Error("Received error from  Order software request for operation: " + operation);
                subject.OnError(new Exception("Received error from Order software request"));
            }
        }

        private void ParameterWriterKitRequest(List<Parameter> parameters)
        {
            // Replaces the field before execution, so the writer handler's correlation check
            // matches this request's responses. This request is built without the shared progress
            // status.
            parameterWriterKitRequest = new ParameterWriterRequest(parameters, partnerId, id, log);
            log.Trace($"[{LoggingRules.ActivityStarted}] ParameterWriterKit");
            (scheduler as IExecutable<IRequest, IResponse>)?.ExecuteAsync(parameterWriterKitRequest);
        }

        internal async Task<bool> ReportParameterChanges(List<Parameter> parameters)
            {
                // Returns false without calling the service when the list is empty or when no
                // parameter code matches a tunable code. Otherwise the whole list is sent: [A, X]
                // with tunables [A] reports both A and X.
                if (!parameters.Any())
                    return false;

                if (!parameters.Where(p => tunableParameters.Any(tp => p.ParameterCode == tp.ParameterCode)).ToList().Any())
                    return false;

            try
            {
                log.Trace($"Reporting parameters changes to NAMS. Parameters: ({string.Join(", ", parameters.Select(p => p.ParameterCode).ToList())}). Product: {product}");
                var committed = await productServices.ReportParameterChanges(parameters.ToList(), product);
                log.Trace($"Parameter changes reported to NAMS. Changes committed = {committed}");
                return committed;
            }
            catch (Exception ex)
            {
                log.Error($"Unable to report parameter changes to NAMS. {ex}");
                // A failed report is logged and turned into false, so it never ends the stream.
                return false;
            }
        }

        /// <summary>
        /// Client service failures never end the stream: a reporting inner exception becomes a
        /// warning, and any other one is only logged. Any other exception ends the stream.
        /// </summary>
        private async Task ReportProgrammingChanges(bool programmingStatus, string jobId)
        {
            try
            {
                log.Trace($"Reporting programming changes to NAMS. Operation: ({operation}). Product: {product}");
                await productServices.ReportProgrammingChanges(new Nams.ReportProgrammingChanges.ProgrammingStatus(programmingStatus, jobId), product, null);
            }
            catch (ClientServices.ClientServicesException ex)
            {
                log.Error($"ClientServiceException occured: {ex}");
                if (ex.InnerException is Nams.Exceptions.ReportingToNamsException reportingToNamsException)
                {
                    subject.OnNext(new WarningResponse(reportingToNamsException));
                }
            }
            catch (Exception ex)
            {
                log.Error($"Unable to report programming changes to NAMS. {ex}");
                subject.OnError(ex);
            }
        }
        /// <summary>
        /// Swaps in a node reader request for the serial number property under the given identifier
        /// and returns this for chaining. It has to be called before ExecuteAsync, because the node
        /// reader handler matches responses against whatever request the field holds when they
        /// arrive.
        /// </summary>
        internal ParameterWriterKit WithNodeReaderIdentifier(Guid nodeReaderIdentifier)
        {
            Guid identifier = nodeReaderIdentifier;
            nodeReaderRequest = new NodeReaderRequest(new NodePropertyMetadata(NodeProperties.SerialNumber),
                new NodeFilterMetadata<List<NodeId>>(new List<NodeId>()), identifier, log);

            return this;
        }

    }
}
