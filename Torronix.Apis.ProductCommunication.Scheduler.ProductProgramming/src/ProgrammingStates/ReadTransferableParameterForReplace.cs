/*
 * Reads transferable parameters only from nodes that are not in the requested nodes, comparing
 * node id strings. For example, with Nodes A, B and C and requested node B, the request reads A
 * and C. Merging, error handling and completion come from ReadTransferableParametersState.
 */
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using System;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class ReadTransferableParameterForReplace : ReadTransferableParametersState
    {
        public ReadTransferableParameterForReplace() 
        {

        }

        protected override IRequest CreateRequest()
        {
            var stateData = stateContext.StateData;
            List<Domain.Products.Node> filteredNodes = stateData.Nodes.Where(node =>
                !stateData.OperationDefinitions.RequestedNodes.Any(x => x.NodeId.Id == node.NodeId.Id)).ToList();
            return new TransferableParameterReaderRequest(
                new ParameterReaderPropertyMetadata(paramProperties),
                stateContext.StateData.PartnerId, stateContext.Identifier, new ProgressStatus(GetProgrammingState()), filteredNodes,
                stateContext.Log);
        }
        /// <summary>
        /// Adds nothing to the base handling: the error is logged and passed to the observer as a
        /// ReadTransferableParametersException.
        /// </summary>
        protected override void OnParameterError(IObserver<IResponse> observer, IResponse response,
            ParameterErrorResponse error)
        {
            base.OnParameterError(observer, response, error);
        }


    }
}
