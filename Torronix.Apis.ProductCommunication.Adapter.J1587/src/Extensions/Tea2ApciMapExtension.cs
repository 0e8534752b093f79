/*
 * Maps between this layer's node property choices and the Tea2 library used by the J1587 adapter.
 * Requested properties are translated into Tea2 request flags, and those flags in turn select a
 * chain of handlers that copies a Tea2 node's identification into a domain Node. One chain copies
 * the brand alone; the other copies the brand plus one module per component that has a part
 * number. Module types are converted member by member, and anything unlisted becomes Unknown.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2.Entities;
using Module = Torronix.Apis.Domain.Products.Module;
using ModuleType = Torronix.Apis.Domain.Products.ModuleType;
using Tea2Module = Torronix.Apis.Domain.Products.Tea2Module;
using NodeProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties;
using Tea2 = Torronix.ApciPlus.Tea2;


namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    internal static class Tea2ApciMapExtension
    {
        public static INodeRequestProperties ToTea2NodeRequestProperties(this NodePropertyMetadata propertyMetadata)
        {
            // A null metadata is treated as a request for base properties.
            propertyMetadata = propertyMetadata ?? new NodePropertyMetadata(NodeProperties.BaseProperties);
            var apciPlusNodeRequestProperties = new NodeRequestProperties();
            // Extended asks for base properties, components and parameters together; any value not
            // listed leaves Flags as a new NodeRequestProperties holds it.
            switch (propertyMetadata.Properties)
            {
                case NodeProperties.BaseProperties:
                    apciPlusNodeRequestProperties.Flags = Tea2.NodeProperties.BaseProperties;
                    break;
                case NodeProperties.Extended:
                    apciPlusNodeRequestProperties.Flags = Tea2.NodeProperties.BaseProperties | Tea2.NodeProperties.Components |
                                                          Tea2.NodeProperties.Parameters;
                    break;
                case NodeProperties.ComponentReadout:
                    apciPlusNodeRequestProperties.Flags = Tea2.NodeProperties.Components;
                    break;
            }
            return apciPlusNodeRequestProperties;
        }

        private static bool SetBaseParams(
            ITea2Node tea2Node,
            Node j1587NodeResult
        )
        {
            // Both handlers start here, and false tells the caller that nothing was copied. A
            // missing Identification still succeeds and leaves Brand null.
            if (  ( tea2Node == null ) || ( j1587NodeResult == null ) )
            {
                return false;
            }
            j1587NodeResult.Brand = tea2Node.Identification?.Make;
            return true;
        }

        /// <summary>
        /// Both chains are built on every call, but only one is returned.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:Parameter names should begin with lower-case letter", Justification = "Reviewed. Suppression is OK here.")]
        public static ChainOfResponsibility<ITea2Node,Node> ToChainOfResponsibility ( this NodeRequestProperties nodeProperties)
        {
            var brandOnlyChain = new ChainOfResponsibility<ITea2Node, Node>(SetBaseParams, false);

            var componentChain = new ChainOfResponsibility<ITea2Node, Node>(
                (tea2Node, j1587NodeResult) =>
                {
                    if (! SetBaseParams(tea2Node, j1587NodeResult))
                    {
                        return false;
                    }
                    // A node without a component list still keeps its brand and reports success.
                    if ( tea2Node.Identification?.Components == null )
                    {
                        return true;
                    }

                    var components = tea2Node.Identification?.Components
                        ?.Where(x => ! string.IsNullOrWhiteSpace(x.PartNumber));
                    foreach (var component in components ?? Enumerable.Empty<IComponent>())
                    {
                        switch (component.ModuleType)
                        {
                            // ECU and USL components become hardware modules that also carry the
                            // node's serial number; every other type becomes a plain module with
                            // only the part number.
                            case Torronix.ApciPlus.Tea2.Entities.ModuleType.ECU:
                            case Torronix.ApciPlus.Tea2.Entities.ModuleType.USL:
                                j1587NodeResult.AddModule(new Tea2HardwareModule(component.ModuleType.Cast(),
                                    component.PartNumber.Sanitize(),
                                    tea2Node.Identification.SerialNumber.Sanitize(), null));
                                break;
                            default:
                                j1587NodeResult.AddModule(new Tea2Module(component.ModuleType.Cast(),
                                    component.PartNumber.Sanitize(), null));
                                break;
                        }
                    }

                    return true;

                },
                    true
                );
            // The component chain is chosen only when every bit of NoProperties is present in
            // Flags; otherwise the root of the brand-only chain is returned.
            if (( nodeProperties.Flags & Tea2.NodeProperties.NoProperties ) == Tea2.NodeProperties.NoProperties )
            {
                return componentChain;
            }
            return brandOnlyChain.Root;
        }

        private static ModuleType Cast(
            this Torronix.ApciPlus.Tea2.Entities.ModuleType tea2
        )
        {
            // Ten Tea2 module types have a domain counterpart of the same name; any other value
            // maps to Unknown rather than throwing.
            switch ( tea2 )
            {
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.APC:
                    return ModuleType.APC;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.CEID:
                    return ModuleType.CEID;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.IEB:
                    return ModuleType.IEB;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.IECU:
                    return ModuleType.IECU;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.ECU:
                    return ModuleType.ECU;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.USL:
                    return ModuleType.USL;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.UTAC:
                    return ModuleType.UTAC;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.IDEC:
                    return ModuleType.IDEC;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.FCU:
                    return ModuleType.FCU;
                case Torronix.ApciPlus.Tea2.Entities.ModuleType.VECU:
                    return ModuleType.VECU;
                default:
                    return ModuleType.Unknown;
            }
        }
    }
}
