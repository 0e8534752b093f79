/*
 * Translates between the caller's request and response types and the NAMS contract types. Each
 * outgoing request becomes an envelope whose Body is built by mapping the same source object again
 * through a matching body map. Each incoming response is unwrapped from its Body. The product
 * configuration response also gets an after-map pass that marks locked nodes by matching contract
 * node ids against the mapped product's nodes through LookupNode and IsNodeEqual. Nested private
 * converters build the operation result from a programming status, translate severities, and build
 * the parameter report list, all through the same ResolutionContext mapper.
 */
namespace Torronix.Apis.Nams.Parsers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AutoMapper;
    using Torronix.Apis.Domain.Products;
    using GetAvailableCampaignsResponse = GetAvailableCampaigns.GetAvailableCampaignsResponse;
    using NamsProgrammingContractv2 = GDSP.NAMS.Contract;
    using ProductConfigurationRequest = ProductConfiguration.ProductConfigurationRequest;
    using ProductConfigurationResponse = ProductConfiguration.ProductConfigurationResponse;

    /// <summary>
    /// Basic mapping between caller contract and outgoing request profile.
    /// </summary>
    public class RequestProfile : Profile
    {
        /// <summary>
        /// All maps are registered here, so the envelope maps and the body maps they depend on are
        /// always added to the configuration together.
        /// </summary>
        public RequestProfile()
        {
            // Body is filled by mapping the whole request object, which AutoMapper resolves
            // through the body map registered next; without that map the Body member could not be
            // built.
            this.CreateMap<ProductConfigurationRequest, NamsProgrammingContractv2.ProductConfiguration.ProductConfigurationRequest>()
                .ForMember(
                    dest => dest.Body,
                    opt =>
                    {
                        opt.MapFrom((ProductConfigurationRequest src) => src);
                    });

            // Only the two members with differing names are configured; any other body members are
            // matched by name under AutoMapper's conventions.
            this.CreateMap<ProductConfigurationRequest, NamsProgrammingContractv2.ProductConfiguration.ProductConfigurationRequestBody>()
                .ForMember(
                    dest => dest.IsBea2BodyCapable,
                    opt =>
                    {
                        opt.MapFrom((ProductConfigurationRequest src) => src.Bea2BodyCapable);
                    })
                .ForMember(
                    dest => dest.ProductId,
                    opt =>
                    {
                        // The caller's ChassisId is what the contract receives as ProductId.
                        opt.MapFrom((ProductConfigurationRequest src) => src.ChassisId);
                    });

            // Result and Product are both lifted out of Body, so the returned object carries
            // nothing from the envelope itself.
            this.CreateMap<NamsProgrammingContractv2.ProductConfiguration.ProductConfigurationResponse, ProductConfigurationResponse>()
                .ForMember(
                    dest => dest.Result,
                    opt =>
                    {
                        opt.MapFrom((NamsProgrammingContractv2.ProductConfiguration.ProductConfigurationResponse src) => src.Body.Result);
                    })
                .ForMember(
                    dest => dest.Product,
                    opt =>
                    {
                        opt.MapFrom((NamsProgrammingContractv2.ProductConfiguration.ProductConfigurationResponse src) => src.Body.Product);
                    })
                .AfterMap((s, d) =>
                {
                    // With no locked-node list, every node keeps whatever IsLocked value the
                    // member mapping gave it.
                    if (s.Body.LockedNodes == null)
                    {
                        return;
                    }

                    // Flattens the NodeIds of every LockedNodes entry into one sequence; a
                    // duplicate id just sets the same flag again.
                    foreach (var x in s.Body.LockedNodes.SelectMany(lockedNodes => lockedNodes.NodeIds))
                    {
                        // Each id triggers a linear scan of the product's nodes, so the cost grows
                        // with ids times nodes.
                        var node = this.LookupNode(d.Product.Nodes, x);
                        // Ids that match no node in the product are skipped without error.
                        if (node != null)
                        {
                            node.IsLocked = true;
                        }
                    }
                });

            // GetAvailableCampaigns
            this.CreateMap<GetAvailableCampaigns.GetAvailableCampaignsRequest,
                    NamsProgrammingContractv2.AvailableUpdates.AvailableUpdatesRequest>()
                .ForMember(
                    dest => dest.Body,
                    opt => { opt.MapFrom(src => src); });

            // The product id is read from the nested Product; other body members are matched by
            // name.
            this.CreateMap<GetAvailableCampaigns.GetAvailableCampaignsRequest,
                    NamsProgrammingContractv2.AvailableUpdates.AvailableUpdatesRequestBody>()
                .ForMember(
                    dest => dest.ProductId,
                    opt => { opt.MapFrom(src => src.Product.ProductId); });

            // Updates are renamed to Campaigns, and Result is taken from Body rather than the
            // envelope.
            this.CreateMap<NamsProgrammingContractv2.AvailableUpdates.AvailableUpdatesResponse, GetAvailableCampaignsResponse>()
                .ForMember(
                    dest => dest.Campaigns,
                    opt => opt.MapFrom(src => src.Body.Updates))
                .ForMember(
                    dest => dest.Result,
                    opt => opt.MapFrom(src => src.Body.Result));

            this.CreateMap<global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareRequest, NamsProgrammingContractv2.OrderSoftware.OrderSoftwareRequest>()
                .ForMember(
                    dest => dest.Body,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareRequest src) => src);
                    });

            // No member is configured, so this body is filled purely by matching member names.
            this.CreateMap<global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareRequest, NamsProgrammingContractv2.OrderSoftware.OrderSoftwareRequestBody>();

            // ConvertUsing replaces member mapping entirely: only Body is mapped, through the
            // body-to-response map below.
            this.CreateMap<NamsProgrammingContractv2.OrderSoftware.OrderSoftwareResponse, global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareResponse>()
                .ConvertUsing((x, d, context) => context.Mapper.Map<global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareResponse>(x.Body));

            this.CreateMap<NamsProgrammingContractv2.OrderSoftware.OrderSoftwareResponseBody, global::Torronix.Apis.Nams.OrderSoftware.OrderSoftwareResponse>()
                .ForMember(
                    dest => dest.ChangesCommitted,
                    opt =>
                    {
                        // The contract's IsChangesCommitted is exposed as ChangesCommitted.
                        opt.MapFrom((NamsProgrammingContractv2.OrderSoftware.OrderSoftwareResponseBody src) => src.IsChangesCommitted);
                    });

            this.CreateMap<global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest, NamsProgrammingContractv2.ReportProgrammingChanges.ReportProgrammingChangesRequest>()
                .ForMember(
                    dest => dest.Body,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest src) => src);
                    });

            // Success copies the status flag, while Result maps the whole Status through the
            // ProgrammingStatus converter registered below.
            this.CreateMap<global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest, NamsProgrammingContractv2.ReportProgrammingChanges.ReportProgrammingChangesRequestBody>()
                .ForMember(
                    dest => dest.Success,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest src) => src.Status.Success);
                    })
                .ForMember(
                    dest => dest.ProductId,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest src) => src.Product.ProductId);
                    })
                .ForMember(
                    dest => dest.Result,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.ReportProgrammingChanges.ReportProgrammingChangesRequest src) => src.Status);
                    });

            // Any ProgrammingStatus mapped to OperationResult, not only the one inside this
            // request, goes through this converter.
            this.CreateMap<global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingStatus, NamsProgrammingContractv2.OperationResult>()
                .ConvertUsing(new ProgrammingStatusToOperationResultConverter());

            this.CreateMap<global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest, NamsProgrammingContractv2.ReportParameterChanges.ReportParameterChangesRequest>()
                .ForMember(
                    dest => dest.Body,
                    opt =>
                    {
                        opt.MapFrom((global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest src) => src);
                    });

            // Reports is filled from the whole request, which resolves through the list converter
            // registered next.
            this.CreateMap<global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest, NamsProgrammingContractv2.ReportParameterChanges.ReportParameterChangesRequestBody>()
                    .ForMember(
                        dest => dest.Requester,
                        opt => opt.MapFrom((global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest src) => src.Requester))
                    .ForMember(
                        dest => dest.Reports,
                        opt => opt.MapFrom((global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest src) => src));

            // The converter always yields a one-element list, so Reports never holds more than one
            // report per request.
            this.CreateMap<global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest, List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport>>()
                .ConvertUsing(new ParameterReportConverter());

            // Severity values are translated one by one; a value outside the three handled cases
            // fails the mapping.
            this.CreateMap<global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity, NamsProgrammingContractv2.SeverityType>()
                .ConvertUsing(new SeverityConverter());

            // Only ReportParameterResponse is lifted out of Body; the element map follows.
            this.CreateMap<NamsProgrammingContractv2.ReportParameterChanges.ReportParameterChangesResponse, global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesResponse>()
                .ForMember(
                    dest => dest.ReportParameterResponse,
                    opt => opt.MapFrom((NamsProgrammingContractv2.ReportParameterChanges.ReportParameterChangesResponse src) => src.Body.ReportParameterResponse));

            // Report responses copy members by matching names.
            this.CreateMap<NamsProgrammingContractv2.ReportParameterChanges.ParameterReportResponse, global::Torronix.Apis.Nams.ReportParameterChanges.ParameterReportResponse>();
        }
        /// <summary>
        /// Returns the first node whose id matches, or null when none does; a repeated id in the
        /// product resolves to its first occurrence.
        /// </summary>
        private Node LookupNode(IEnumerable<Node> nodes, NamsProgrammingContractv2.INodeId nodeId)
        {
            return nodes.FirstOrDefault(n => this.IsNodeEqual(nodeId, n.NodeId));
        }

        /// <summary>
        /// Matches only ids of the same scheme: a Tea2Plus id against a NodeNameId and a Tea2 id
        /// against a MidId, comparing the contract values by their ToString form. For example, a
        /// Tea2NodeId whose Mid prints as "12" matches a MidId with Mid "12" but never a
        /// NodeNameId. A null or other id falls to default and returns false.
        /// </summary>
        private bool IsNodeEqual(NamsProgrammingContractv2.INodeId iNodeId, NodeId nodeId)
        {
            switch (iNodeId)
            {
                case NamsProgrammingContractv2.Tea2PlusNodeId t2PlusNodeId:
                    if (nodeId is NodeNameId nameId)
                    {
                        // All three parts must match; Family, Type and Position are compared as
                        // ordinal strings, so case and formatting must agree exactly.
                        return nameId.Family == t2PlusNodeId.NodeName.Family.ToString() &&
                            nameId.Type == t2PlusNodeId.NodeName.Type.ToString() &&
                            nameId.Position == t2PlusNodeId.NodeName.Position.ToString();
                    }

                    // A scheme mismatch leaves the switch and reaches the final false.
                    break;
                case NamsProgrammingContractv2.Tea2NodeId tea2NodeId:
                    if (nodeId is MidId midId)
                    {
                        return midId.Mid == tea2NodeId.Mid.ToString();
                    }

                    break;
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Builds one OperationResult from a list of errors. The error with the highest ResultCode
        /// supplies Severity and ResultCode, while Message joins every error's message in list
        /// order.
        /// </summary>
        private class ProgrammingStatusToOperationResultConverter :
            ITypeConverter<global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingStatus, NamsProgrammingContractv2.OperationResult>
        {
            public NamsProgrammingContractv2.OperationResult Convert(global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingStatus src, NamsProgrammingContractv2.OperationResult destination, ResolutionContext context)
            {
                // OrderByDescending is stable, so among equal result codes the first-listed error
                // wins. Errors must not be null, since the LINQ call throws on a null source.
                var firstError = src.Errors.OrderByDescending(x => x.ResultCode).FirstOrDefault();

                // An empty error list reports success as Information with an empty message and
                // code 0.
                if (firstError == null)
                {
                    return new NamsProgrammingContractv2.OperationResult
                    {
                        Severity = NamsProgrammingContractv2.SeverityType.Information,
                        Message = string.Empty,
                        ResultCode = 0
                    };
                }

                // Example: errors with codes 3 ("a") and 7 ("b") give ResultCode 7, the severity
                // of the code-7 error, and Message "a, b".
                return new NamsProgrammingContractv2.OperationResult
                {
                    Severity = context.Mapper.Map<NamsProgrammingContractv2.SeverityType>(firstError.Severity),
                    Message = string.Join(", ", src.Errors.Select(x => x.Message)),
                    ResultCode = firstError.ResultCode
                };
            }
        }

        /// <summary>
        /// Wraps the request's product, requester, repair order number and parameters into a single
        /// ParameterReport; the product id, requester and parameter list are converted through the
        /// context mapper, so maps for those types must exist in the same configuration.
        /// </summary>
        private class ParameterReportConverter : ITypeConverter<global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest, List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport>>
        {
            public List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport> Convert(global::Torronix.Apis.Nams.ReportParameterChanges.ReportParameterChangesRequest src, List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport> destination, ResolutionContext context)
            {
                // The destination list passed in is ignored; a fresh list is always returned.
                List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport> listOfItems = new List<NamsProgrammingContractv2.ReportParameterChanges.ParameterReport>();

                listOfItems.Add(
                    new NamsProgrammingContractv2.ReportParameterChanges.ParameterReport
                    {
                        ProductId = context.Mapper.Map<NamsProgrammingContractv2.ProductId>(src.Product.ProductId),
                        CompanyCode = src.Product.CompanyCode,
                        PerformingUser = context.Mapper.Map<NamsProgrammingContractv2.Requester>(src.Requester),
                        RepairOrderNumber = src.RepairOrderNumber,
                        Parameters = context.Mapper.Map<List<NamsProgrammingContractv2.Parameter>>(src.Parameters)
                    });
                return listOfItems;
            }
        }

        /// <summary>
        /// Maps the three known severities by name and has no fallback.
        /// </summary>
        private class SeverityConverter :
            ITypeConverter<global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity, NamsProgrammingContractv2.SeverityType>
        {
            public NamsProgrammingContractv2.SeverityType Convert(global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity src, NamsProgrammingContractv2.SeverityType destination, ResolutionContext context)
            {
                switch (src)
                {
                    case global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity.Information:
                        return NamsProgrammingContractv2.SeverityType.Information;

                    case global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity.Error:
                        return NamsProgrammingContractv2.SeverityType.Error;

                    case global::Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity.Warning:
                        return NamsProgrammingContractv2.SeverityType.Warning;
                }

                // Reached for any enum value outside Information, Error and Warning, including
                // undefined numeric values cast to the enum.
                throw new ArgumentException("Error occured converting the severity on ProgrammingStatuses.");
            }
        }
    }
}
