/*
 * Registers the maps that turn domain modules, node ids, nodes, product ids and products into
 * their service contract types.
 */
using AutoMapper;
using Torronix.Apis.Domain.Products;
using MidId = Torronix.Apis.Domain.Products.MidId;
using Module = Torronix.Apis.Domain.Products.Module;
using NodeId = Torronix.Apis.Domain.Products.NodeId;
using NodeNameId = Torronix.Apis.Domain.Products.NodeNameId;
using ProductId = Torronix.Apis.Domain.Products.ProductId;

namespace Torronix.Apis.Nams.Parsers
{

    /// <summary>
    /// This class uses Explicitly defined mappings, because it shows intentional.
    /// </summary>
    internal class NodeDomainToServiceProfile : Profile
    {
        public NodeDomainToServiceProfile()
        {
            ConvertToINodeId();
            ConvertModules();
        }

        private void ConvertModules()
        {
            // Include makes a map from the base Module dispatch on runtime type: a Tea2Module held
            // as Module becomes a contract Tea2Module, while Tea2PlusModule becomes a plain
            // contract Module and Tea2PlusHardwareModule a HardwareModule. Each included pair
            // needs its own CreateMap below.
            CreateMap<Module, Torronix.GDSP.NAMS.Contract.Module>()
                .Include<Tea2Module, Torronix.GDSP.NAMS.Contract.Tea2Module>()
                .Include<Tea2PlusModule, Torronix.GDSP.NAMS.Contract.Module>()
                .Include<Tea2HardwareModule, GDSP.NAMS.Contract.Tea2HardwareModule>()
                .Include<Tea2PlusHardwareModule, GDSP.NAMS.Contract.HardwareModule>();
            CreateMap<Tea2Module, GDSP.NAMS.Contract.Tea2Module>();
            CreateMap<Tea2HardwareModule, GDSP.NAMS.Contract.Tea2HardwareModule>();
            CreateMap<Tea2PlusModule, GDSP.NAMS.Contract.Module>();
            CreateMap<Tea2PlusHardwareModule, GDSP.NAMS.Contract.HardwareModule>();
        }
        private void ConvertToINodeId()
        {
            // A NodeId becomes the contract INodeId interface: a MidId maps to Tea2NodeId and a
            // NodeNameId to Tea2PlusNodeId, chosen by runtime type.
            CreateMap<NodeId, GDSP.NAMS.Contract.INodeId>()
                .Include<MidId, GDSP.NAMS.Contract.Tea2NodeId>()
                .Include<NodeNameId, GDSP.NAMS.Contract.Tea2PlusNodeId>();
            CreateMap<MidId, GDSP.NAMS.Contract.Tea2NodeId>();
            CreateMap<NodeNameId, GDSP.NAMS.Contract.Tea2PlusNodeId>()
                .ForMember(dest => dest.NodeName, options => options.MapFrom(source => source));
            // Node and Product map by matching member names, so members whose types have a map
            // here are converted through it.
            CreateMap<Node, GDSP.NAMS.Contract.Node>();
            CreateMap<NodeNameId, GDSP.NAMS.Contract.NodeName>();
            CreateMap<ProductId, GDSP.NAMS.Contract.ProductId>();
            CreateMap<Product, GDSP.NAMS.Contract.Product>();
        }
    }
}
