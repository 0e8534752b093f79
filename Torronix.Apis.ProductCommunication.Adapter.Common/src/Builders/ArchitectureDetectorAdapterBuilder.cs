/*
 * Builds an architecture detector adapter from the communication interface that the injected
 * adapter carries. WithFilters stores optional filter metadata; Build reads it, falling back to
 * default CAN id prefixes, parallel execution and auto baud for values the metadata leaves out or
 * when WithFilters was never called. Every adapter from one builder receives the same response
 * subject.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tools;
using Torronix.ApciPlus.Utilities;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using IAdapter = Torronix.ApciPlus.Communication.IAdapter;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Builders
{
    internal sealed class ArchitectureDetectorAdapterBuilder : IArchitectureDetectorAdapterBuilder
    {
        /// <summary>
        /// Null until WithFilters is called; Build then uses its default for every filter value.
        /// </summary>
        private ArchitectureDetectorFilterMetadata architectureDetectorFilterMetadata;

        private readonly ICommunicationInterfaceAdapter communicationInterfaceAdapter;
        private readonly ILog logger;
        /// <summary>
        /// Created once per builder, so repeated Build calls hand the same subject to each adapter.
        /// </summary>
        private readonly ISubject<IResponse> subject = new Subject<IResponse>();

        public ArchitectureDetectorAdapterBuilder(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog logger)
        {
            this.communicationInterfaceAdapter = communicationInterfaceAdapter;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IArchitectureDetectorAdapterBuilder WithFilters(ArchitectureDetectorFilterMetadata filterMetadata)
        {
            ThrowIfNullExtension.ArgumentNullExceptionOnNull(filterMetadata, nameof(filterMetadata));

            architectureDetectorFilterMetadata = filterMetadata;

            return this;
        }

        public Guid CorrelationID { get; set; }
        public Guid Identifier { get; set; }

        public IArchitectureDetectorAdapter Build()
        {
            logger.Trace("Entering");

            // The "as" cast yields null when the carried interface is not an APCI adapter, so the
            // next line throws ArgumentNullException instead of an InvalidCastException.
            IAdapter apciAdapter = communicationInterfaceAdapter.GetCommunicationInterfaceCarrier().CommunicationInterface as IAdapter;
            
            ThrowIfNullExtension.ArgumentNullExceptionOnNull(apciAdapter, nameof(apciAdapter));

            // Properties is EngineCheck whatever filters were given.
            var apciRequest = new ArchitectureRequest(apciAdapter)
            {
                CanIds = architectureDetectorFilterMetadata?.CanIdPrefixes ?? new List<uint> {0x18DA0000, 0x1F400000 },
                ParallelExecution = architectureDetectorFilterMetadata?.ExecuteInParallel ?? true,
                AutoBaude = architectureDetectorFilterMetadata?.UseAutoBaud ?? true,
                Properties = ArchitectureRequestProperties.EngineCheck
            };
            Async.CallingContext = null;

            var result = new ArchitectureDetectorAdapter(apciRequest, this.subject, this.logger);

            logger.Trace("Leaving");

            return result;
        }
    }
}
