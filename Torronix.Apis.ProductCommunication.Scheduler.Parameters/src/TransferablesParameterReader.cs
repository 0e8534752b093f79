using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Reads the transferable parameters of one node, the parameters that must carry over when the
    /// node is replaced.
    /// </summary>
    /// <seealso cref="ParameterReaderBase" />
    public class TransferablesParameterReader : ParameterReaderBase
    {
        private readonly TransferableParameterReaderRequest request;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferablesParameterReader" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="log">The log.</param>
        /// <param name="nodeId">The node whose transferable parameters are read.</param>
        /// <param name="paramProperties">The parameter properties.</param>
        public TransferablesParameterReader(IActivityScheduler scheduler, string partnerId, ILog log, NodeId nodeId, ParameterProperties paramProperties) : base(scheduler, log)
        {
            request = new TransferableParameterReaderRequest(new ParameterReaderPropertyMetadata(paramProperties), partnerId, Guid.NewGuid(),
                new ProgressStatus(), new List<Node> { new Node(nodeId) }, log);
        }

        /// <summary>
        /// Runs the request.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        protected override void RunRequest(IActivityScheduler scheduler)
        {
            (scheduler as IExecutable<IRequest, IResponse>)?.ExecuteAsync(request);
        }

        /// <summary>
        /// Sets the request identifier.
        /// </summary>
        protected override void SetRequestIdentifier()
        {
            IdentifierId = request.Identifier;
            CorrelationId = request.CorrelationId;
        }
    }
}
