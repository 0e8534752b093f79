using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// ParameterReader
    /// </summary>
    /// <seealso cref="ParameterReaderBase" />
    /// <seealso cref="IParameterReader" />
    public class ParameterReader : ParameterReaderBase, IParameterReader
    {
        private readonly ParameterReaderRequest request;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterReader" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="parameterCodes">The parameter codes.</param>
        /// <param name="paramProperties">The parameter properties.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="log">The log.</param>
        /// <param name="nodeFilter">The node filter.</param>
        /// <exception cref="ArgumentNullException">parameterCodes</exception>
        public ParameterReader(IActivityScheduler scheduler, string partnerId, List<string> parameterCodes, ParameterProperties paramProperties, Guid id, ILog log, NodeId nodeFilter = null) : base(scheduler, log)
        {
            // A null list is rejected here; the shorter constructor passes its null default on as
            // an empty list of codes.
            var checkedParameterCodes = parameterCodes ?? throw new ArgumentNullException(nameof(parameterCodes));

            // ReSharper disable once JoinDeclarationAndInitializer
            ParameterReaderPropertyMetadata propMetadata;


            // The metadata is derived only from the properties flag; with DoNotIncludeProperties
            // as the default, no properties are requested unless the caller asks.
            propMetadata = new ParameterReaderPropertyMetadata(paramProperties);
            // A null nodeFilter is passed on unchanged; how it limits the nodes is decided by the
            // request.
            request = new ParameterReaderRequest(propMetadata, partnerId, checkedParameterCodes, id, log, nodeFilter);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterReader" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="log">The log.</param>
        /// <param name="parameterCodes">The parameter codes; null is taken as an empty list.</param>
        /// <param name="paramProperties">The parameter properties.</param>
        /// <param name="nodeFilter">The node filter.</param>
        public ParameterReader(IActivityScheduler scheduler, string partnerId, ILog log, List<string> parameterCodes = null, ParameterProperties paramProperties = ParameterProperties.DoNotIncludeProperties, NodeId nodeFilter = null) : this(scheduler, partnerId, parameterCodes ?? new List<string>(), paramProperties, Guid.NewGuid(), log, nodeFilter)
        {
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
            // Both ids are copied from the request so the base class can filter responses; this
            // must happen before any response arrives.
            IdentifierId = request.Identifier;
            CorrelationId = request.CorrelationId;
        }
    }
}
