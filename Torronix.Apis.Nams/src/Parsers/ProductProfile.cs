/*
 * Registers AutoMapper maps that translate between the NAMS contract types and this API's domain,
 * request and response types. The constructor declares every map. The private helpers run while a
 * mapping is in progress and call context.Mapper.Map for nested objects, so they depend on the
 * maps declared beside them. Products are built by MapProducts. Polymorphic updates and
 * programming packages are routed by runtime type to their concrete maps. Operations go through
 * OperationConverter, which translates the operation enum and reads parameters by key.
 */
using System;
using System.Linq;
using AutoMapper;
using Apis = Torronix.Apis;
using Variant = Torronix.GDSP.NAMS.Contract.Variant;
using Node = Torronix.GDSP.NAMS.Contract.Node;
using Header = Torronix.Apis.Nams.Header;
using GetAvailableCampaigns = Torronix.Apis.Nams.GetAvailableCampaigns;
using OrderSoftware = Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.GetAvailableCampaigns;

namespace Torronix.Apis.Nams.Parsers
{
    using Nams = Torronix.GDSP.NAMS.Contract;

    public class ProductProfile : Profile
    {
        /// <summary>
        /// Builds the domain product from its mapped ProductId, then adds each variant and node one
        /// at a time through the nested Variant and Node maps. A null Variants or Nodes collection
        /// leaves that part of the product empty instead of failing.
        /// </summary>
        private Apis.Domain.Products.Product MapProducts(Nams.Product s, ResolutionContext context)
        {
            var product = new global::Torronix.Apis.Domain.Products.Product(context.Mapper.Map<global::Torronix.Apis.Domain.Products.ProductId>(s.ProductId));
            if (s.Variants != null)
            {
                foreach (var variant in s.Variants)
                {
                    product.AddVariant(context.Mapper.Map<Nams.Variant, global::Torronix.Apis.Domain.Products.Variant>(variant));
                }
            }

            if (s.Nodes != null)
            {
                foreach (var node in s.Nodes)
                {
                    product.AddNode(context.Mapper.Map<Nams.Node, global::Torronix.Apis.Domain.Products.Node>(node));
                }
            }

            return product;
        }

        public ProductProfile()
        {
            CreateMap<Nams.ChassisId, global::Torronix.Apis.Domain.Products.ChassisId>().ConstructUsing(x => new Apis.Domain.Products.ChassisId(x.Series, x.Number));
            // The domain ChassisId exposes ChassisNumber and ChassisSeries, which differ from the
            // contract's Number and Series, so both members are mapped explicitly.
            CreateMap<global::Torronix.Apis.Domain.Products.ChassisId, Nams.ChassisId>().ForMember(dest => dest.Number, opt => opt.MapFrom(src => src.ChassisNumber))
                .ForMember(dest => dest.Series, opt => opt.MapFrom(src => src.ChassisSeries));
            // The whole domain ChassisId becomes the contract ProductId's ChassisId through the
            // map above. Vin is ignored, so it keeps whatever the new ProductId holds by default.
            CreateMap<global::Torronix.Apis.Domain.Products.ChassisId, Nams.ProductId>().ForMember(dest => dest.ChassisId, opt => opt.MapFrom(src => src)).ForMember(dest => dest.Vin, opt => opt.Ignore());

            CreateMap<Nams.ProductId, global::Torronix.Apis.Domain.Products.ProductId>();

            // MapProducts already fills Variants and Nodes through AddVariant and AddNode.
            // Ignoring these members stops AutoMapper from assigning them again after
            // construction.
            CreateMap<Nams.Product, global::Torronix.Apis.Domain.Products.Product>().ConstructUsing(MapProducts)
                .ForMember(dest => dest.Variants, opt => opt.Ignore())
                .ForMember(dest => dest.Nodes, opt => opt.Ignore())
                .ForMember(dest => dest.LockedNodes, opt => opt.Ignore());


            CreateMap<Header, Nams.Header>();
            CreateMap<Requester, Nams.Requester>();
            CreateMap<global::Torronix.Apis.Domain.Products.Variant, Nams.Variant>();
            CreateMap<Nams.Result, Result>();
            CreateMap<Nams.AdditionalInfo, AdditionalInfo>();
            CreateMap<Nams.Variant, global::Torronix.Apis.Domain.Products.Variant>();
            CreateMap<Nams.Header, Header>();

            // Only a CampaignUpdate produces a Campaign, through the explicit map below. Any other
            // IUpdate implementation maps to null.
            CreateMap<Nams.AvailableUpdates.IUpdate, Campaign>().ConvertUsing(MapUpdateBaseToCampaign);
            CreateMap<Nams.AvailableUpdates.CampaignUpdate, Campaign>()
            .ForMember(dest => dest.CampaignDescription, opt => opt.MapFrom(src => src.Description))
            .ForMember(dest => dest.CampaignOperations, opt => opt.MapFrom(src => src.Operations))
            .ForMember(dest => dest.CampaignNo, opt => opt.MapFrom(src => src.SccNumber));

            CreateMap<Nams.AvailableUpdates.CampaignOperation, CampaignOperation>()
            .ForMember(dest => dest.KitNo, opt => opt.MapFrom(src => src.KitNumber))
            .ForMember(dest => dest.OperationNo, opt => opt.MapFrom(src => src.Number))
            .ForMember(dest => dest.OperationDescription, opt => opt.MapFrom(src => src.Description))
            .ForMember(dest => dest.NodeIds, opt => opt.MapFrom(src => src.NodeId));

            // OperationConverter replaces member-by-member mapping entirely, so only Type,
            // CampaignNo and KitNo are set on the result.
            CreateMap<OrderSoftware.Operation, Nams.Operation>().ConvertUsing(new OperationConverter());

            // Routes the base package type to the Tea2 or Tea2Plus map according to its runtime
            // type. Those two maps must therefore stay registered, and any other package type
            // yields null.
            CreateMap<Nams.NodeProgrammingPackage, OrderSoftware.NodeProgrammingPackage>().ConvertUsing(MapNodeProgrammingPackage);
            CreateMap<Nams.Tea2NodeProgrammingPackage, OrderSoftware.Tea2NodeProgrammingPackage>();
            CreateMap<Nams.Tea2PlusNodeProgrammingPackage, OrderSoftware.Tea2PlusNodeProgrammingPackage>();

        }
        /// <summary>
        /// The campaign argument supplied by AutoMapper is unused; a new Campaign is always
        /// produced by the nested map.
        /// </summary>
        private Campaign MapUpdateBaseToCampaign(Nams.AvailableUpdates.IUpdate updateBase, Campaign campaign, ResolutionContext context)
        {
            if (updateBase is Nams.AvailableUpdates.CampaignUpdate updateCampaign)
            {
                return context.Mapper.Map<Campaign>(updateCampaign);
            }
            return null;
        }
        /// <summary>
        /// The node argument is unused. Each recognized package type gets a freshly mapped
        /// instance, checked as Tea2 first and then Tea2Plus.
        /// </summary>
        private OrderSoftware.NodeProgrammingPackage MapNodeProgrammingPackage(Nams.NodeProgrammingPackage serviceProgrammingPackage, OrderSoftware.NodeProgrammingPackage node, ResolutionContext context)
        {
            if (serviceProgrammingPackage is Nams.Tea2NodeProgrammingPackage tea2)
            {
                return context.Mapper.Map<OrderSoftware.Tea2NodeProgrammingPackage>(tea2);
            }
            if (serviceProgrammingPackage is Nams.Tea2PlusNodeProgrammingPackage tea2Plus)
            {
                return context.Mapper.Map<OrderSoftware.Tea2PlusNodeProgrammingPackage>(tea2Plus);
            }
            return null;
        }

        class OperationConverter : ITypeConverter<OrderSoftware.Operation, Nams.Operation>
        {
            public Nams.Operation Convert(OrderSoftware.Operation src, Nams.Operation destination, ResolutionContext context)
            {
                Nams.ActionType type;
                // Kit has no direct counterpart and becomes GenericUpdate; the other three names
                // carry over unchanged. Any other value throws ArgumentOutOfRangeException, with
                // "Type" as the parameter name and the value as the message.
                switch (src.Type)
                {
                    case OrderSoftware.OperationType.Campaign:
                        type = Nams.ActionType.Campaign;
                        break;
                    case OrderSoftware.OperationType.Kit:
                        type = Nams.ActionType.GenericUpdate;
                        break;
                    case OrderSoftware.OperationType.Replace:
                        type = Nams.ActionType.Replace;
                        break;
                    case OrderSoftware.OperationType.Update:
                        type = Nams.ActionType.Update;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Type", $"{src.Type}");

                }
                // Keys are matched after lowercasing, so "CampaignNo" and "KITNO" both match. If a
                // key appears more than once, the first entry wins.
                return new Nams.Operation
                {
                     CampaignNo = src.OperationParameters.FirstOrDefault(x => x.Key.ToLower() == "campaignno").Value,
                     KitNo = src.OperationParameters.FirstOrDefault(x => x.Key.ToLower() == "kitno").Value,
                    Type = type
                };
            }
        }
    }
}
