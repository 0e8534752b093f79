/*
 * Translates between the adapter's request model and the Tea2Plus node protocol. A requested
 * property set becomes node request flags, and node name ids become a numeric filter. The flags
 * then choose a chain of handlers that copy fields from a received INodeEx into a Node result.
 * When the flags match either all-properties combination, one handler fills product id, physical
 * address, brand and the module lists at once. Otherwise a base handler is followed by one handler
 * per requested chassis id, VIN or node name flag, appended in that order, and Tea2Plus module
 * types are folded into the domain ModuleType as modules are built.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using ModuleType = Torronix.Apis.Domain.Products.ModuleType;
using NodeProperties = Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest.NodeProperties;
using RequestedNodeProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties;
using Tea2PlusModuleType = Torronix.ApciPlus.Tea2Plus.Entities.ModuleType;
using Tea2ModuleType = Torronix.ApciPlus.Tea2.Entities.ModuleType;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    internal static class ApciMapExtension
    {
        public static INodeRequestProperties ToNodeRequestProperties(this NodePropertyMetadata propertyMetadata)
        {
            // A null metadata is treated as a NodeName request.
            var properties = propertyMetadata ?? new NodePropertyMetadata(RequestedNodeProperties.NodeName);
            var nodeRequestProperties = new NodeRequestProperties();
            // NodeName asks for the four identity flags, and All and AllExceptCaptions map to
            // their matching flag sets. Any other value returns a request whose Flags stay at
            // their default.
            if (RequestedNodeProperties.NodeName == properties.Properties)
            {
                nodeRequestProperties.Flags = (NodeProperties.PhysicalAddress | NodeProperties.NodeName | NodeProperties.ChassisId | NodeProperties.VIN);
                return nodeRequestProperties;
            }
            
            if (RequestedNodeProperties.All == properties.Properties)
            {
                nodeRequestProperties.Flags = NodeProperties.AllWithCaptions;
                return nodeRequestProperties;
            }

            if (RequestedNodeProperties.AllExceptCaptions == properties.Properties)
            {
                nodeRequestProperties.Flags = NodeProperties.AllExceptCaptions;
                return nodeRequestProperties;
            }
            return nodeRequestProperties;
        }

        public static INodeRequestFilter ToNodeRequestFilter(this IEnumerable<NodeNameId> filters)
        {
            var nodeNames = new List<NodeName>();
            foreach (var filter in filters)
            {
                string nodeFamily = filter.Family;
                string nodeType = filter.Type;
                string nodePosition = filter.Position;
                // Each id part must be a decimal number from 0 to 65535, or ushort.Parse throws
                // FormatException or OverflowException, so one bad entry fails the whole filter.
                // Example: family "12", type "3" and position "0" give NodeName(12, 3, 0).
                nodeNames.Add(new NodeName(ushort.Parse(nodeFamily), ushort.Parse(nodeType), ushort.Parse(nodePosition)));
            }

            return new NodeNameFilter(nodeNames);
        }

        /// <summary>
        /// Returns null instead of throwing when the ChassisId constructor rejects the text,
        /// whatever exception it raises. Callers use null to fall back to a VIN-only ProductId.
        /// </summary>
        private static ChassisId ParseChassisId(string chassisId)
        {
            try
            {
                return new ChassisId(chassisId);
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Fills the fields every request shares: ProductId, physical address, the microsoft module
        /// from MswPartnumber, and brand. Returns false and leaves the result untouched when either
        /// argument is null. The node must be a Tea2PlusNode at runtime, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private static bool SetBaseParams(INodeEx tea2PlusNode, Node iso15765NodeResult)
        {
            if ((null == tea2PlusNode) || (null == iso15765NodeResult)) return false;

            var chassisId = ParseChassisId(tea2PlusNode?.Identification?.ChassisId?.ChassisId?.Sanitize());
            // A chassis id that parses gives a ProductId built from both chassis id and VIN.
            // Otherwise the ProductId comes from the VIN alone, which is null when the node has no
            // VIN.
            if (chassisId != null)
            {
                iso15765NodeResult.ProductId = new ProductId(chassisId, tea2PlusNode?.Identification?.VIN?.ToString()?.Sanitize());
            }
            else
            {
                iso15765NodeResult.ProductId = new ProductId(tea2PlusNode?.Identification?.VIN?.ToString()?.Sanitize());
            
            }
            iso15765NodeResult.PhysicalAddress = ((Tea2PlusNode)tea2PlusNode).Id.PhysicalAddress;
            iso15765NodeResult.AddModule(new Tea2PlusModule(ModuleType.MicroSoft, tea2PlusNode.MswPartnumber));
            iso15765NodeResult.Brand = tea2PlusNode?.Identification?.ChassisId?.Brand?.Sanitize();
            return true;
        }

        /// <summary>
        /// Single handler for the AllWithCaptions flags: it sets the base fields through
        /// SetBaseParams, then adds data, hardware and software modules in that order, after the
        /// microsoft module.
        /// </summary>
        private static ChainOfResponsibility<INodeEx, Node> AllWithCaptions()
        {
            return new ChainOfResponsibility<INodeEx, Node>((tea2PlusNode, iso15765NodeResult) =>
            {
                if (!SetBaseParams(tea2PlusNode, iso15765NodeResult)) return false;

                foreach (var component in DataComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                foreach (var component in HardwareComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                foreach (var component in SoftwareComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                return true;
            }, true);
        }

        /// <summary>
        /// Same as AllWithCaptions except that the base fields are set inline, so no microsoft
        /// module from MswPartnumber is added. Identification must be non-null here because it is
        /// dereferenced directly.
        /// </summary>
        private static ChainOfResponsibility<INodeEx, Node> AllExceptCaptions()
        {
            return new ChainOfResponsibility<INodeEx, Node>((tea2PlusNode, iso15765NodeResult) =>
            {
                if ((null == tea2PlusNode) || (null == iso15765NodeResult)) return false;

                var chassisId = ParseChassisId(tea2PlusNode.Identification.ChassisId?.ChassisId?.Sanitize());
                if (chassisId != null)
                {
                    iso15765NodeResult.ProductId = new ProductId(chassisId, tea2PlusNode.Identification.VIN?.ToString()?.Sanitize());
                }
                else
                {
                    iso15765NodeResult.ProductId = new ProductId(tea2PlusNode.Identification.VIN?.ToString()?.Sanitize());
                }
                iso15765NodeResult.PhysicalAddress = ((Tea2PlusNode)tea2PlusNode).Id.PhysicalAddress;
                iso15765NodeResult.Brand = tea2PlusNode.Identification.ChassisId?.Brand?.Sanitize();
                
                foreach (var component in DataComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                foreach (var component in HardwareComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                foreach (var component in SoftwareComponents(tea2PlusNode))
                {
                    iso15765NodeResult.AddModule(component);
                }
                return true;
            }, true);
        }
        public static ChainOfResponsibility<INodeEx, Node> ToChainOfResponsibility(this NodeRequestProperties nodeProperties)
        {
            
            // The base handler is built up front but only used when neither all-properties
            // combination matches.
            var nodeBaseChain = new ChainOfResponsibility<INodeEx, Node>(SetBaseParams, false);
            // Each test needs every bit of the combination, not just one. AllWithCaptions is
            // tested first, so flags holding all of its bits take that chain even if they also
            // hold every AllExceptCaptions bit.
            if ((nodeProperties.Flags & (NodeProperties.AllWithCaptions)) == (NodeProperties.AllWithCaptions))
            {
                return AllWithCaptions();
            }
            if ((nodeProperties.Flags & (NodeProperties.AllExceptCaptions)) == (NodeProperties.AllExceptCaptions))
            {
                return AllExceptCaptions();
            }

            // Optional handlers are appended after the base one in chassis id, VIN, node name
            // order, and the Root of the resulting chain is returned. Example: the default
            // NodeName request from ToNodeRequestProperties sets all four identity flags, so the
            // chain runs base, chassis id, VIN, node name.
            return nodeBaseChain.AddChassisId(nodeProperties).AddVIN(nodeProperties).AddNodeName(nodeProperties).Root;
        }

        private static ChainOfResponsibility<INodeEx, Node> AddNodeName(this ChainOfResponsibility<INodeEx, Node> chain,
            NodeRequestProperties nodeProperties)
        {
            // Appended only when the NodeName flag is set. The handler rewrites just the physical
            // address, which again requires a Tea2PlusNode.
            if ((nodeProperties.Flags & (NodeProperties.NodeName)) == (NodeProperties.NodeName))
            {
                chain = AddToChainOfResponsibility(chain, new ChainOfResponsibility<INodeEx, Node>((node, iso15765NodeResult) =>
                {
                    if ((null == node) || (null == iso15765NodeResult)) return false;
                    iso15765NodeResult.PhysicalAddress = ((Tea2PlusNode)node).Id.PhysicalAddress;
                    return true;
                }, false));
            }
            return chain;
        }

        private static ChainOfResponsibility<INodeEx, Node> AddVIN(this ChainOfResponsibility<INodeEx, Node> chain,
            NodeRequestProperties nodeProperties)
        {
            // When the VIN flag is set, appends a handler that recomputes ProductId with the same
            // chassis id then VIN-only fallback as SetBaseParams.
            if ((nodeProperties.Flags & (NodeProperties.VIN)) == (NodeProperties.VIN))
            {
                chain = AddToChainOfResponsibility(chain, new ChainOfResponsibility<INodeEx, Node>((node, iso15765NodeResult) =>
                {
                    if ((null == node) || (null == iso15765NodeResult)) return false;

                    var chassisId = ParseChassisId(node.Identification.ChassisId?.ChassisId?.Sanitize());
                    if (chassisId != null)
                    {
                        iso15765NodeResult.ProductId = new ProductId(chassisId, node.Identification.VIN?.ToString()?.Sanitize());
                    }
                    else
                    {
                        iso15765NodeResult.ProductId = new ProductId(node.Identification.VIN?.ToString()?.Sanitize());
                    }

                    return true;
                }, false));
            }
            return chain;
        }
        private static ChainOfResponsibility<INodeEx, Node> AddChassisId(this ChainOfResponsibility<INodeEx, Node> chain,
            NodeRequestProperties nodeProperties)
        {
            // Unlike the VIN handler, this one changes ProductId only when the chassis id parses.
            // An unparseable chassis id keeps whatever ProductId an earlier handler set.
            if ((nodeProperties.Flags & (NodeProperties.ChassisId)) == (NodeProperties.ChassisId))
            {
                chain = AddToChainOfResponsibility(chain, new ChainOfResponsibility<INodeEx, Node>((node, iso15765NodeResult) =>
                {
                    if ((null == node) || (null == iso15765NodeResult)) return false;

                    var chassisId = ParseChassisId(node.Identification.ChassisId?.ChassisId?.Sanitize());
                    if (chassisId != null)
                    {
                        iso15765NodeResult.ProductId = new ProductId(chassisId, node.Identification.VIN?.ToString()?.Sanitize());
                    }

                    return true;
                }, false));
            }
            return chain;
        }
        private static List<Tea2PlusModule> SoftwareComponents(INodeEx node)
        {
            // Software components with a null or blank part number are skipped, and a null list
            // gives an empty result.
            return node.Identification.SoftwareComponents != null ? node.Identification.SoftwareComponents
                .Where(x => !string.IsNullOrWhiteSpace(x.PartNumber))
                .Select(softwareComponent => new Tea2PlusModule(softwareComponent.ModuleType.Cast(), softwareComponent.PartNumber))
                .ToList() : new List<Tea2PlusModule>();
        }

        private static List<Tea2PlusHardwareModule> HardwareComponents(INodeEx node)
        {
            // A hardware component is kept when it has a non-blank part number or a module type
            // other than the enum default, so an entry with neither is dropped. HardwareComponents
            // must be a Tea2PlusHardwareComponents at runtime, or the cast throws.
            return node.Identification.HardwareComponents != null ? ((Tea2PlusHardwareComponents)node.Identification.HardwareComponents).Components
                .Where(x => !string.IsNullOrWhiteSpace(x.PartNumber) || (!x.ModuleType.Equals(default(Tea2PlusModuleType)))).Select(hardwareComponent =>
                    new Tea2PlusHardwareModule(hardwareComponent.ModuleType.Cast(), hardwareComponent.PartNumber, hardwareComponent.SerialNumber)).ToList() : new List<Tea2PlusHardwareModule>();
        }

        private static List<Tea2PlusModule> DataComponents(INodeEx node)
        {
            // Same filtering as for software components; the null-conditional and ?? turn a null
            // list into an empty one.
            return node.Identification.DataComponents?.Where(x => !string.IsNullOrWhiteSpace(x.PartNumber))
                   .Select(dataComponent => new Tea2PlusModule(dataComponent.ModuleType.Cast(), dataComponent.PartNumber))
                   .ToList() ?? new List<Tea2PlusModule>();
        }
        /// <summary>
        /// A null chain is replaced by the new handler. Otherwise the handler is attached with
        /// SetNext and that call's result is returned. The Add methods pass that result along, and
        /// ToChainOfResponsibility reads Root from it.
        /// </summary>
        private static ChainOfResponsibility<INodeEx, Node> AddToChainOfResponsibility(ChainOfResponsibility<INodeEx, Node> chain,
            ChainOfResponsibility<INodeEx, Node> toBeAddedInChain)
        {
            if (null == chain)
            {
                chain = toBeAddedInChain;
                return chain;
            }
            return chain.SetNext(toBeAddedInChain);
        }

        /// <summary>
        /// Pairs of protocol types collapse to one domain type: MainHW and Core become Core, and
        /// MicroSoft and MSW become MicroSoft. Any value not listed maps to Undefined rather than
        /// throwing.
        /// </summary>
        private static ModuleType Cast(this Tea2PlusModuleType tea2Plus)
        {
            switch (tea2Plus)
            {
                case Tea2PlusModuleType.MainHW:
                case Tea2PlusModuleType.Core:
                    return ModuleType.Core;
                case Tea2PlusModuleType.Coding:
                    return ModuleType.Coding;
                case Tea2PlusModuleType.Data:
                    return ModuleType.Data;
                case Tea2PlusModuleType.ESD:
                    return ModuleType.ESD;
                case Tea2PlusModuleType.MicroSoft:
                case Tea2PlusModuleType.MSW:
                    return ModuleType.MicroSoft;
                case Tea2PlusModuleType.MechanicalHardware:
                    return ModuleType.MechanicalHardware;
                case Tea2PlusModuleType.ElectricalHardware:
                    return ModuleType.ElectricalHardware;
                case Tea2PlusModuleType.Software:
                    return ModuleType.Software;
                default:
                    return ModuleType.Undefined;
            }
        }
    }
}
