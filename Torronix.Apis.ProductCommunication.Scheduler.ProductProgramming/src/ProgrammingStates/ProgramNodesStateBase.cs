/*
 * Programs the product's nodes with their ordered software packages. Validation opens one
 * repository stream per content reference into a shared dictionary. CreateRequest passes that
 * dictionary, with packages for the nodes not yet programmed, to a NodeProgrammingRequest.
 * Programmer responses record which nodes have started and finished, and finished nodes are saved
 * to the persistent cache. Errors, failed validation and completion all close the opened streams.
 * If a Tea2 node has started, an error changes the flow state to a Tea2 rollback.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgrammingPackages;
using Common = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
#pragma warning disable S2094
    internal abstract class ProgramNodesStateBase : StateBase
    {
        /// <summary>
        /// Keyed by content reference name. Dictionary.Add throws on a repeated name, and
        /// IsStateInputValid turns that into a failed validation.
        /// </summary>
        private Dictionary<string, Stream> contentReferencesStreams = new Dictionary<string, Stream>();

        /// <summary>
        /// Set only by IsStateInputValid, so that ValidationFailedAction can report the original
        /// cause.
        /// </summary>
        private Exception validationException;

        private readonly bool forceLowSpeedProgramming;

        protected ProgramNodesStateBase(bool forceLowSpeedProgramming = false) : base("ProgramNodesState")
        {
            // This is the default next state. OnNextSpecificAction replaces it with
            // Tea2RollbackState once a Tea2 node starts.
            NextState = ProgrammingFlowState.CustomersChoise;
            this.forceLowSpeedProgramming = forceLowSpeedProgramming;
        }
        protected ProgramNodesStateBase(ProgrammingFlowState nextState, bool forceLowSpeedProgramming = false) : this(forceLowSpeedProgramming)
        {
            NextState = nextState;
        }
        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.ProgramNodes;
        }

        protected override IRequest CreateRequest()
        {
            var nodePackages = GetSoftwarePackages();

            return new NodeProgrammingRequest(stateContext.StateData.PartnerId,
                new ProgressStatus(GetProgrammingState()), stateContext.Identifier,
                contentReferencesStreams, nodePackages, stateContext.Product.Nodes, stateContext.Log, forceLowSpeedProgramming, null);
        }

        private IEnumerable<NodeProgrammingPackage> GetSoftwarePackages()
        {
            // Suppose Nodes is A, B and C, and B is already programmed. Only the packages for A
            // and C are kept. A package whose node is not in Nodes is dropped.
            var filteredNodes = GetNodesToBeProgrammed();
            var programmingPackages = new List<NodeProgrammingPackage>();

            // The match compares the id strings for equality, so only packages of pending nodes
            // are selected.
            foreach (var package in stateContext.StateData.OrderSoftwareData.SoftwarePackages.Where(nodePackage =>
                filteredNodes.Any(filteredNode => nodePackage.Node.NodeId.Id.Equals(filteredNode.NodeId.Id))))
            {
                programmingPackages.Add(GetNodeProgrammingPackage(package));
            }

            return programmingPackages;
        }

        private NodeProgrammingPackage GetNodeProgrammingPackage(Nams.OrderSoftware.NodeProgrammingPackage package)
        {
            // A Tea2 package takes its transferable parameters from the entry whose key has the
            // same node id. If several keys match, only the first value is used. If none match,
            // Transferables is left unset.
            if (package is Nams.OrderSoftware.Tea2NodeProgrammingPackage tea2NodePackage)
            {
                var transferables = stateContext.StateData.TransferableParameters.Where(
                    keyValue => keyValue.Key.NodeId.Id.Equals(package.Node.NodeId.Id));

                Common.ProgrammingPackages.Tea2NodeProgrammingPackage tea2InternalNodeProgrammingPackage =
                    new Common.ProgrammingPackages.Tea2NodeProgrammingPackage(tea2NodePackage.Node,
                        tea2NodePackage.SoftwarePackageReferences);
                if (transferables.Any())
                {
                    tea2InternalNodeProgrammingPackage.Transferables = transferables.FirstOrDefault().Value;
                }

                return tea2InternalNodeProgrammingPackage;
            }

            // Any package that is not Tea2 is taken to be a Tea2Plus package and carries its
            // software package XML instead of references.
            var tea2PlusPackage = package as Nams.OrderSoftware.Tea2PlusNodeProgrammingPackage;
            return new Common.ProgrammingPackages.Tea2PlusNodeProgrammingPackage(tea2PlusPackage.Node, tea2PlusPackage.SoftwarePackageXml);
        }

        /// <summary>
        /// Excludes the nodes whose NodeId is already in SuccessfullyProgrammedNodes, so that a
        /// repeated request does not reprogram them.
        /// </summary>
        private List<Domain.Products.Node> GetNodesToBeProgrammed()
        {
            //Filter out any nodes already programmed.
            return stateContext.StateData.Nodes.Where(
                n => !stateContext.StateData.SuccessfullyProgrammedNodes.Contains(n.NodeId)).ToList();
        }
        
        /// <summary>
        /// Non-programmer responses are ignored. A started response is only recorded. Every other
        /// programmer response marks its node as programmed.
        /// </summary>
        protected override void OnNextSpecificAction(IResponse response)
        {
            if (!(response is EswProgrammerResponseBase programmerResponse))
                return;

            if (response is EswProgrammingStartedResponse startedResponse)
            {
                stateContext.Log.Trace($"Programming of node: ({startedResponse.NodeId}) is started.");
                // Started nodes are kept apart from finished ones, so Tea2NodesProgrammed can see
                // a Tea2 node that began but did not finish.
                stateContext.StateData.StartedProgrammedNodes.Add(startedResponse.NodeId);

                if (Tea2NodesProgrammed())
                {
                    NextState = ProgrammingFlowState.Tea2RollbackState;
                }

                // Returning here stops a started response from also being counted as a completion
                // below.
                return;
            }
            else if(response is J1587EswProgrammerCompletedResponse j1587EswProgrammingCompletedResponse)
            {
                stateContext.Log.Trace($"Failed transferable patching for node({j1587EswProgrammingCompletedResponse.NodeId}), " +
                    $"failed parameters: [{String.Join(",", j1587EswProgrammingCompletedResponse.FailedParameters.Select(x => x.ParameterCode))}]");

                // With the null-conditional, a null TransferableParameters leaves matchingNode
                // null, and nothing is replaced.
                var matchingNode = stateContext.StateData.TransferableParameters?.Keys.FirstOrDefault(node => node.NodeId.Equals(j1587EswProgrammingCompletedResponse.NodeId));
                if(matchingNode != null)
                {
                    // The node's list is replaced by only the parameters that failed to patch. The
                    // code then falls through, and the node is still recorded as programmed.
                    stateContext.StateData.TransferableParameters[matchingNode] = j1587EswProgrammingCompletedResponse.FailedParameters;
                }
            }

            if (response is EswProgrammerResponseBase)
            {
                stateContext.Log.Trace($"Programming of node: ({programmerResponse.NodeId}) is completed.");
                stateContext.StateData.SuccessfullyProgrammedNodes.Add(programmerResponse.NodeId);
                // Progress is saved after each finished node, so that a restored run can skip the
                // nodes already done.
                stateContext.SaveInPersistentCache();
            }
        }

        /// <summary>
        /// Returns true once any Tea2 node has started, whether or not it later finished.
        /// </summary>
        protected bool Tea2NodesProgrammed()
        {
            return stateContext.StateData.StartedProgrammedNodes.Any(id => id.Protocol == Domain.Products.Protocols.Tea2);
        }

        /// <summary>
        /// Streams opened before the failing content reference are closed here. The error is
        /// reported with CancelRecoveryResponse whatever the nodes are.
        /// </summary>
        protected override void ValidationFailedAction(IObserver<IResponse> observer)
        {
            stateContext.Log.Error("Received error on get file from repository");
            Unsubscribe();
            CloseStreams();
            stateContext.OnErrorAction(validationException, ProgrammingFlowState.CancelRecoveryResponse);
            observer.OnError(ToOuterException(validationException));
        }

        /// <summary>
        /// The steps run in this order: report full progress, switch to the Tea2 rollback state if
        /// a Tea2 node started, unsubscribe, close the streams, pass the wrapped error with the
        /// state from GetStateOnCancel, and only then notify the observer.
        /// </summary>
        protected override void OnErrorHandler(Exception x, IObserver<IResponse> observer)
        {
            ReportFullProgress(observer);
            stateContext.Log.Error($"Received error response from {Name} request: {x}");
            stateContext.Log.Trace($"[{LoggingRules.FlowEndsWithErrorResponse}] {Name} NOK");
            if (Tea2NodesProgrammed())
            {
                stateContext.SetState(ProgrammingFlowState.RollBackTea2Response);
            }
            Unsubscribe();
            CloseStreams();
            stateContext.OnErrorAction(ToOuterException(x), GetStateOnCancel());
            observer.OnError(ToOuterException(x));

        }

        protected override void ErrorResponseAction(IObserver<IResponse> observer, ErrorResponse response)
        {
            // Error responses go through the same handler, so they get the same rollback and
            // cleanup.
            OnErrorHandler(response.Error, observer);
        }

        /// <summary>
        /// Validation means opening every content reference stream. Any exception from the
        /// repository or the dictionary is stored, and validation returns false.
        /// </summary>
        protected override bool IsStateInputValid()
        {
            try
            {
                RetrieveContentReferenceStreams();
                return true;
            }
            catch (Exception ex)
            {
                validationException = ex;
                return false;
            }
        }

        private void RetrieveContentReferenceStreams()
        {
            foreach (var contentRefenceName in stateContext.StateData.OrderSoftwareData.ContentReferences)
            {
                // Streams added before an exception stay in the dictionary, so CloseStreams can
                // still close them.
                var stream = stateContext.FileRepository.GetFile(contentRefenceName);
                contentReferencesStreams.Add(contentRefenceName, stream);
            }
        }

        protected override Exception ToOuterException(Exception ex)
        {
            return new ProgramNodesException("An error occurred when programming nodes.", ex);
        }

        private void CloseStreams()
        {
            foreach (var keyValue in contentReferencesStreams)
            {
                // A null stream returned by the repository is skipped. The entries stay in the
                // dictionary after closing.
                keyValue.Value?.Close();
            }
        }

        protected override void OnCompletedSpecificAction(IResponse response, IObserver<IResponse> observer)
        {
            CloseStreams();
            // The streams are closed before the base completion runs.
            base.OnCompletedSpecificAction(response, observer);
        }
    }
#pragma warning restore S2094
}
