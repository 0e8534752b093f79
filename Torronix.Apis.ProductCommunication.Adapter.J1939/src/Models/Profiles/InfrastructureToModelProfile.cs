/*
 * Configures AutoMapper conversions between infrastructure node property messages, J1939 request
 * properties and domain nodes. Incoming NodePropertyMetadata becomes J1939NodeRequestProperties by
 * first mapping its Properties enum through ConstructJ1939NodeProperties. Those request properties
 * then map to a chain-of-responsibility step, which copies an IJ1939Node onto a domain Node using
 * the IJ1939Node map defined here.
 */
using System;
using AutoMapper;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models.Profiles
{
    using CoR1 = Torronix.Apis.ProductCommunication.Adapter.Common.ChainOfResponsibility<IJ1939Node, Torronix.Apis.Domain.Products.Node>;

    public class InfrastructureToModelProfile : Profile
    {
        public InfrastructureToModelProfile()
        {
            CreateMap<J1939NodeRequestProperties, CoR1>()
                .ConstructUsing(ConstructChainOfResponsibility);

            CreateMap<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodePropertyMetadata, J1939NodeRequestProperties>()
                .ConstructUsing((src, ctx) => new J1939NodeRequestProperties(ctx.Mapper.Map<J1939NodeProperties>(src.Properties)));

            CreateMap<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties, J1939NodeProperties>()
                .ConstructUsing(ConstructJ1939NodeProperties);

            // Only PhysicalAddress is configured explicitly, taking the source address. Other
            // members follow AutoMapper's matching by name.
            CreateMap<IJ1939Node, Torronix.Apis.Domain.Products.Node>()
                .ForMember(dest => dest.PhysicalAddress, opt => opt.MapFrom(src => src.SA));
        }

        private J1939NodeProperties ConstructJ1939NodeProperties(Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties src, ResolutionContext ctx)
        {
            // Each input value maps to the J1939 value of the same name. Any other value throws
            // ArgumentOutOfRangeException, so a new NodeProperties member needs a case here.
            switch (src)
            {
                case Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.Unknown:
                    return J1939NodeProperties.Unknown;

                case Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.Minimal:
                    return J1939NodeProperties.Minimal;

                case Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.AllWithoutCaption:
                    return J1939NodeProperties.AllWithoutCaption;

                case Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.All:
                    return J1939NodeProperties.All;
                default:
                    throw new ArgumentOutOfRangeException(nameof(src), src, null);
            }
        }

        private static CoR1 ConstructChainOfResponsibility(J1939NodeRequestProperties src, ResolutionContext ctx)
        {
            // The handler ignores src and captures ctx. It maps into the existing node and always
            // returns true, and the false argument is passed to the chain as given.
            return new CoR1((j1939Node, node) =>
            {
                ctx.Mapper.Map(j1939Node, node);
                return true;

            }, false);
        }
    }
}
