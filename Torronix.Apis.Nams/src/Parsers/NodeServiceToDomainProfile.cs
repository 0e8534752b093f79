/*
 * Translates NAMS service contract nodes, node identifiers and modules into the domain product
 * types by registering AutoMapper maps in the profile constructor. The node map builds a domain
 * Node by calling back into the mapper for its identifier and for each module. Module mapping
 * dispatches on the runtime module class to pick the matching domain module type. Node identifiers
 * map polymorphically, and can also be wrapped into a zero- or one-element list.
 */
using System.Collections.Generic;

using AutoMapper;

using Torronix.GDSP.NAMS.Contract;
using Products = Torronix.Apis.Domain.Products;


namespace Torronix.Apis.Nams.Parsers
{
    internal class NodeServiceToDomainProfile : Profile
    {
        public NodeServiceToDomainProfile() // Init mapping in constructor
        {
            ConvertToNodeID();
            ConvertModules();
            ConvertNode();
        }

        private void ConvertNode()
        {
            // Modules is ignored as a member, so AddModule inside ConstructUsing is the only path
            // that fills the domain node's modules.
            CreateMap<Node, Products.Node>()
                .ForMember(dest => dest.IsLocked, opt => opt.Ignore()) // cannot be mapped from service node
                .ForMember(dest => dest.ProductId, opt => opt.Ignore()) // cannot be mapped from service node
                .ForMember(dest => dest.Brand, opt => opt.Ignore()) // cannot be mapped from service node
                .ForMember(dest => dest.PhysicalAddress, opt => opt.Ignore()) // cannot be mapped from service node
                .ForMember(dest => dest.Modules, opt => opt.Ignore()) // needs to be set separately as extra info is needed
                .ConstructUsing((node, context) =>
                                {
                                    var domainNode = new Products.Node(context.Mapper.Map<Products.NodeId>(node.NodeId));
                                    // A null module collection yields a node with no modules
                                    // added.
                                    if(node.Modules != null)
                                    {
                                        foreach(var module in node.Modules)
                                        {
                                            domainNode.AddModule(context.Mapper.Map<Products.Module>(module));
                                        }
                                    }
                                    return domainNode;
                                });

            // Lets callers map an identifier straight to a collection, using the converter at the
            // end of the profile.
            CreateMap<INodeId, IEnumerable<Products.NodeId>>()
                .ConvertUsing(new NodeIdToNodeIdListConverter());
        }

        private void ConvertModules()
        {
            // Routes every service Module through MapServiceModuleToModule, so the concrete domain
            // type is chosen from the runtime type rather than the declared one.
            CreateMap<Module, Products.Module>().ConvertUsing((serviceModule, module, context)
                          => MapServiceModuleToModule(serviceModule, module, context));

            CreateMap<Tea2Module, Products.Tea2Module>()
                .ConstructUsing((x, context) => new Products.Tea2Module(context.Mapper.Map<Products.ModuleType>(x.Type), x.PartNumber, x.FieldNumber));
            CreateMap<Tea2HardwareModule, Products.Tea2HardwareModule>()
                .ConstructUsing((x, context) => new Products.Tea2HardwareModule(context.Mapper.Map<Products.ModuleType>(x.Type), x.PartNumber, x.SerialNumber, x.FieldNumber));

            // Registered from the base Module type, so it also serves as the fallback for modules
            // that match no more specific case.
            CreateMap<Module, Products.Tea2PlusModule>()
                .ConstructUsing((x, context) => new Products.Tea2PlusModule(context.Mapper.Map<Products.ModuleType>(x.Type), x.PartNumber));
            CreateMap<HardwareModule, Products.Tea2PlusHardwareModule>()
                .ConstructUsing((x, context) => new Products.Tea2PlusHardwareModule(context.Mapper.Map<Products.ModuleType>(x.Type), x.PartNumber, x.SerialNumber));
        }

        private void ConvertToNodeID()
        {
            // Include makes a map to NodeId pick the derived map from the runtime source: a
            // Tea2PlusNodeId becomes a NodeNameId, and a Tea2NodeId becomes a MidId.
            CreateMap<INodeId, Products.NodeId>().Include<Tea2PlusNodeId, Products.NodeNameId>()
                                        .Include<Tea2NodeId, Products.MidId>();

            // The family, type and position parts of the node name are passed on as their string
            // forms.
            CreateMap<Tea2PlusNodeId, Products.NodeNameId>()
                .ConstructUsing(x =>
                    new Products.NodeNameId(x.NodeName.Family.ToString(),
                                    x.NodeName.Type.ToString(),
                                    x.NodeName.Position.ToString()));

            CreateMap<Tea2NodeId, Products.MidId>()
                .ConstructUsing(x =>
                    new Products.MidId(x.Mid.ToString()));


        }

        /// <summary>
        /// Case order matters because the first matching pattern wins. HardwareModule is tested
        /// before the plain Module case so that hardware modules keep their serial number, and
        /// Module comes last as the catch-all. A null serviceModule matches no type pattern and
        /// returns null.
        /// </summary>
        private Products.Module MapServiceModuleToModule(Module serviceModule, Products.Module module, ResolutionContext context) // custom mapper
        {
            //mapping for Tea2, hardware Module
            switch(serviceModule)
            {
                case Tea2Module x:
                    return context.Mapper.Map<Products.Tea2Module>(x);
                case Tea2HardwareModule x:
                    return context.Mapper.Map<Products.Tea2HardwareModule>(x);
                case HardwareModule x:
                    return context.Mapper.Map<Products.Tea2PlusHardwareModule>(x);
                case Module x:
                    return context.Mapper.Map<Products.Tea2PlusModule>(x);
                default:
                    return null;
            }

        }

        private class NodeIdToNodeIdListConverter : ITypeConverter<INodeId, IEnumerable<Products.NodeId>>
        {
            public IEnumerable<Products.NodeId> Convert(INodeId source, IEnumerable<Products.NodeId> destination, ResolutionContext context)
            {
                // A null identifier gives an empty list. Any other identifier gives a list holding
                // its single mapped NodeId.
                if(source == null)
                {
                    return new List<Products.NodeId>();
                }else{
                    return new List<Products.NodeId>(){context.Mapper.Map<Products.NodeId>(source)};
                }

            }
        }
    }
}
