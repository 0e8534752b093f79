/*
 * Builds the J1587 adapter that programs software onto a single Tea2 node. Fluent calls store the
 * node, content streams, transferable parameters, a low-speed override and an optional error gate,
 * while a subscription collects parameters read from the vehicle into a shared list. Build first
 * checks the error gate, then creates an online data source and a software download from all of
 * this state. It wraps the download in the adapter and links a notifier subject to both the gate
 * and the adapter.
 */
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal class J1587EswProgrammerAdapterBuilder : AdapterBuilderBase, IEswProgrammerAdapterBuilder
    {
        private Node node;
        private bool shouldOverrideToLowSpeedProgramming;
        /// <summary>
        /// Starts empty so Build can run without AddStreamReferences; that call replaces the
        /// dictionary rather than merging into it.
        /// </summary>
        private IDictionary<string, Stream> streamReferences = new Dictionary<string, Stream>();
        private IErrorGate errorGate;
        /// <summary>
        /// Filled by the parameter reader subscription and handed to the software download
        /// alongside the transferable parameters.
        /// </summary>
        private readonly List<IParameter> listOfApciParameters = new List<IParameter>();
        private IEnumerable<Parameter> transferableParameters = new List<Parameter>();

        internal J1587EswProgrammerAdapterBuilder( IApciFactoryRequests apciFactoryRequest ) : base( apciFactoryRequest )
        {
        }

        public IEswProgrammerAdapterBuilder WithNode( Node node )
        {
            this.node = node ?? throw new ArgumentNullException( nameof( node ) );
            // Only Tea2 nodes are accepted by this builder; any other node type throws
            // WrongTypeOfNodeException.
            if( !node.IsTea2Node )
            {
                throw new WrongTypeOfNodeException("A Tea2Plus node is receive instead of Tea2.");
            }

            return this;
        }

        public IEswProgrammerAdapterBuilder AddStreamReferences( Dictionary<string, Stream> contentReferences )
        {
            streamReferences = contentReferences;
            return this;
        }

        public IEswProgrammerAdapterBuilder AddTransferableParameters( IEnumerable<Parameter> transferableParameters )
        {
            this.transferableParameters = transferableParameters;
            return this;
        }

        public IEswProgrammerAdapterBuilder SetShouldOverrideToLowSpeedProgramming(
            bool shouldOverrideToLowSpeedProgramming
        )
        {
            this.shouldOverrideToLowSpeedProgramming = shouldOverrideToLowSpeedProgramming;
            return this;
        }

        public IEswProgrammerAdapterBuilder WithParameterReaderAPCISubscription(
            Subject<IParameterResults> observer
        )
        {
            observer.Subscribe(
                    result =>
                    {
                        // Null batches are skipped and each non-null batch is appended, so two
                        // results of 3 and 5 parameters give 8 entries; completion only logs that
                        // count.
                        if( result != null )
                        {
                            listOfApciParameters.AddRange( result.ToList() );
                        }
                    },
                    error =>
                    {
                    },
                    () =>
                    {
                        Log.Trace( $"Received parameters: {listOfApciParameters.Count}" );
                    }
            );
            return this;
        }

        public IEswProgrammerAdapterBuilder WithProgrammingSpecificationXml(string programmingSpecificationXml)
        {
            return this;
        }

        public IEswProgrammerAdapterBuilder WithErrorGate( IErrorGate errorGate )
        {
            this.errorGate = errorGate;
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace( "Entering" );
            // A failure already recorded by the gate stops the build before any data source or
            // download is created.
            if( errorGate != null && errorGate.HasError )
            {
                throw errorGate.Exception;
            }
            var singleServiceNotifier = new Subject<IResponse>();
            // The notifier is registered with the gate when one is set and attached to the adapter
            // below. If construction fails, the catch pushes the exception into it before
            // rethrowing, so its subscribers see the failure as well as the caller.
            errorGate?.AddSubject( singleServiceNotifier );

            try
            {
                IDataSource onlineDataSource = ApciFactoryRequests.CreateOnlineDataSource();

                Log.Trace( $"Transferables to patch: [{string.Join(", ", this.listOfApciParameters.Select(x => x.Id.Code))}]" );
                Log.Trace( $"Transferable parameters: [{string.Join(", ", this.transferableParameters.Select(parameter => parameter.ParameterCode))}]" );
                // The download receives the list that the subscription fills, together with the
                // low-speed override. Its result is cast to IJ1587SoftwareDownload, and any other
                // type throws inside the try.
                var softwareDownload = this.ApciFactoryRequests.CreateSoftwareDownload( node, Fingerprint, streamReferences, onlineDataSource, this.transferableParameters, listOfApciParameters, this.shouldOverrideToLowSpeedProgramming);
                var adapter = new J1587EswProgrammerAdapter( Subject, ApciFactoryRequests.Log, node, ( IJ1587SoftwareDownload )softwareDownload, Identifier, CorrelationID, Progress);

                adapter.Subscribe( singleServiceNotifier );
                Log.Trace( "Leaving" );

                return adapter;
            }
            catch( Exception e )
            {
                singleServiceNotifier.OnError( e );
                throw;
            }
        }
    }
}
