/*
 * Keeps the node set through WithNode. Build gets a normal-mode request for that node from the
 * factory requests and wraps it in a J1587SetECUInNormalModeAdapter with the base builder's log,
 * subject and progress. If Build runs before WithNode, node is still null and goes to
 * SetEcuInNormalModeRequest as is.
 */
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    /// <summary>
    /// Builds the adapter that puts one TEA2 unit back into normal mode.
    /// </summary>
    internal sealed class J1587SetECUInNormalModeAdapterBuilder : AdapterBuilderBase, ISetECUInNormalModeAdapterBuilder
    {
        private Node node;

        internal J1587SetECUInNormalModeAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
        }

        public ISetECUInNormalModeAdapterBuilder WithNode(Node node)
        {
            // A null node throws here at once, so a node set through this method is never null
            // when Build uses it.
            this.node = node ?? throw new ArgumentNullException(nameof(node));
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace("Entering");
            try
            {
                var request = ApciFactoryRequests.SetEcuInNormalModeRequest(node);
                var adapter = new J1587SetECUInNormalModeAdapter(Log, request, Subject, Progress);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception exception)
            {
                Log.Error($"Unable to build set ECU in normal mode adapter {exception}");
                // The bare throw rethrows the same exception with its stack trace once the failure
                // is logged.
                throw;
            }
        }
    }
}
