/*
 * Builds either a single-node or a vehicle-wide J1587 parameter reader adapter. Nodes come from
 * WithNodes, which replaces the list, or from WithObserver, which appends the nodes of each
 * J1587NodeReaderResponse to whatever list the field holds at that moment. That can be a list the
 * caller passed to WithNodes. A parameter filter, context and property metadata are optional and
 * are passed to the factory as set. If WithNode supplied a MidId, Build looks that node up in the
 * list and makes a single-node request. Otherwise it needs at least one node and makes a vehicle
 * request. Both paths turn the property metadata into APCI flags through GetParameterProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using ApciPlusProp = Torronix.ApciPlus.Architecture.Commands.ParameterRequest.IParameterProperties;
using ISubject = System.Reactive.Subjects.ISubject<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>;
using ApciParamSubject =
    System.Reactive.Subjects.ISubject<Torronix.ApciPlus.Architecture.Results.IParameterResults>;
using ParameterProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.ParameterProperties;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal class J1587ParameterReaderAdapterBuilder : AdapterBuilderBase, IParameterReaderAdapterBuilder
    {
        /// <summary>
        /// When null, GetParameterProperties falls back to ParameterProperties.Default.
        /// </summary>
        private ParameterReaderPropertyMetadata propertyMetadata;
        /// <summary>
        /// Starts empty, so Build's node checks work even if neither WithNodes nor WithObserver was
        /// called.
        /// </summary>
        private List<Node> nodes;
        /// <summary>
        /// Passed to both adapter kinds as is, including null when WithAPCISubscription was not
        /// called.
        /// </summary>
        private ApciParamSubject apciSubject;
        
        /// <summary>
        /// Null unless WithParameterContext runs; the factory receives it either way.
        /// </summary>
        private ParameterContext context;
        /// <summary>
        /// Choosing the path: non-null selects the single-node request, null the vehicle request.
        /// </summary>
        private NodeId nodeId;
        /// <summary>
        /// WithFilters and WithTransferables both write this field, so the later call wins.
        /// </summary>
        private IParametersFilter apciParameterFilter;

        internal J1587ParameterReaderAdapterBuilder(IApciFactoryRequests parameterReaderRequest) 
            : base(parameterReaderRequest)
        {
            nodes = new List<Node>();
        }

        public IParameterReaderAdapterBuilder WithNodes(List<Node> nodeFilter)
        {
            // Replaces the list instead of merging, so nodes added earlier by the observer are
            // dropped.
            nodes = nodeFilter ?? throw new ArgumentNullException(nameof(nodeFilter));

            return this;
        }

        public IParameterReaderAdapterBuilder WithAPCISubscription(ApciParamSubject apciSubject)
        {
            this.apciSubject = apciSubject;

            return this;
        }

        public IParameterReaderAdapterBuilder WithObserver(ISubject observer)
        {
            // The callback reads the nodes field at each emission, so it appends to whichever list
            // is current then.
            observer.Subscribe(result =>
            {
                var response = result as J1587NodeReaderResponse;

                if (response != null && response.NodeResults != null)
                {
                    nodes.AddRange(response.NodeResults);
                }
            }, error =>
            {
            }, () =>
            {
            });

            return this;
        }

        public IParameterReaderAdapterBuilder WithFilters(List<string> parameterFilter)
        {
            if (parameterFilter == null)
            {
                throw new ArgumentNullException(nameof(parameterFilter));
            }

            // Replaces a transferable filter set earlier.
            apciParameterFilter = new ParametersFilter(parameterFilter);

            return this;
        }

        public IParameterReaderAdapterBuilder WithProperties(ParameterReaderPropertyMetadata properties)
        {
            propertyMetadata = properties ?? throw new ArgumentNullException(nameof(properties));

            return this;
        }

        public IParameterReaderAdapterBuilder WithParameterContext()
        {
            // The scope is always Complete; no other scope can be chosen here.
            context = new ParameterContext { Scope = ParameterContextScope.Complete };

            return this;
        }

        public IParameterReaderAdapterBuilder WithNode(NodeId nodeId)
        {
            // A null id is ignored and leaves any id set earlier in place.
            if (nodeId == null)
            {
                return this;
            }

            // Only MidId instances are accepted; other NodeId kinds throw.
            if (!(nodeId is MidId))
            {
                throw new WrongTypeOfNodeException($"Node id {nodeId.Id} has a wrong type");
            }

            this.nodeId = nodeId;

            return this;
        }

        public IParameterReaderAdapterBuilder WithTransferables()
        {
            // Replaces any name-based filter from WithFilters.
            apciParameterFilter = new TransferableParameterFilter();
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace("Entering");

            if (nodeId != null)
            {
                // Takes the first node whose NodeId equals the requested id. The node must already
                // be in the list through WithNodes or WithObserver.
                var progNode = nodes.FirstOrDefault(n => n.NodeId.Equals(nodeId)); 

                if (progNode == null)
                {
                    // The exception message is just the text "progNode".
                    throw new WrongTypeOfNodeException(nameof(progNode));
                }

                var parameterRequest = ApciFactoryRequests.GetParameterRequest(progNode, context, apciParameterFilter);

                parameterRequest.Properties = GetParameterProperties();

                // This path logs through the factory's Log. It has no try/catch, so its failures
                // propagate without the error log used below.
                var parameterReaderAdapter = new J1587ParameterReaderAdapter(ApciFactoryRequests.Log,
                                                                            parameterRequest, 
                                                                            progNode, 
                                                                            apciSubject,
                                                                            Identifier,
                                                                            CorrelationID,
                                                                            Progress);

                Log.Trace("Leaving");

                return parameterReaderAdapter;
            }

            // Reached only when no single node was requested.
            if (!nodes.Any())
            {
                throw new ArgumentException("nodes", "Tea2 nodes are missing");
            }

            try
            {
                var parameterRequest = ApciFactoryRequests.GetVehicleParameterRequest(nodes, context, apciParameterFilter);

                parameterRequest.Properties = GetParameterProperties();

                // Unlike the single-node adapter, this one also gets the whole node list along
                // with the subject, forced-readout and cache values.
                var vehicleParameterReaderAdapter = new J1587VehicleParameterReaderAdapter(Log,
                                                                                            parameterRequest, 
                                                                                            Subject, 
                                                                                            Identifier,
                                                                                            CorrelationID,
                                                                                            Progress,
                                                                                            ForcedReadOut, 
                                                                                            apciSubject,
                                                                                            Cache, 
                                                                                            nodes);

                Log.Trace("Leaving");

                return vehicleParameterReaderAdapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build parameter reader adapter {e}");
                throw;
            }
        }

        /// <summary>
        /// Translates request flags into APCI parameter flags. Example: Force | OverrideSafety
        /// gives ForceUnknownFaultUpdate | SkipSafetyCheck.
        /// </summary>
        private ApciPlusProp GetParameterProperties()
        {
            var reqProp = propertyMetadata ?? new ParameterReaderPropertyMetadata(ParameterProperties.Default);

            var apciProp = new ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperties();

            // ProcessAlarms returns early. Example: ProcessAlarms | OverrideSafety | Simulate
            // gives only ProcessAlarms | ForceUnknownFaultUpdate, without SkipSafetyCheck or
            // ExecuteInPriority.
            if ((reqProp.ParameterProperties & ParameterProperties.ProcessAlarms) == ParameterProperties.ProcessAlarms)
            {
                apciProp.Flags |= Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperty.ProcessAlarms;
                apciProp.Flags |= Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperty.ForceUnknownFaultUpdate;

                return apciProp;
            }

            if ((reqProp.ParameterProperties & ParameterProperties.Force) == ParameterProperties.Force)
            {
                apciProp.Flags |= Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperty.ForceUnknownFaultUpdate;
            }

            if ((reqProp.ParameterProperties & ParameterProperties.OverrideSafety) == ParameterProperties.OverrideSafety)
            {
                apciProp.Flags |= Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperty.SkipSafetyCheck;
            }

            // Simulate is mapped to the ExecuteInPriority flag.
            if ((reqProp.ParameterProperties & ParameterProperties.Simulate) == ParameterProperties.Simulate)
            {
                apciProp.Flags |= Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperty.ExecuteInPriority;
            }

            return apciProp;
        }
    }
}
