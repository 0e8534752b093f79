/*
 * Writes a data record to a data identifier of one node (or all nodes, functionally).
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using WriteDataByIdentifier = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Works like the tester present task, except that each request also carries a data identifier
    /// and the bytes to write, both fixed when the task is built.
    /// </summary>
    internal class WriteDataByIdentifierTask : ServiceTask
    {
        private readonly ushort dataIdentifier;
        /// <summary>
        /// The array is kept by reference, so changes the caller makes to it before SendRequest
        /// runs go into the request.
        /// </summary>
        private readonly byte[] data;

        /// <summary>
        /// The two constructors differ only in how the base finds its application layer: directly
        /// with a source address, or through a provider.
        /// </summary>
        public WriteDataByIdentifierTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, ushort dataIdentifier, byte[] data, int priority)
            : base(appLayer, sa, ta, taType, suppressPositiveResponse, priority)
        {
            this.dataIdentifier = dataIdentifier;
            this.data = data;
        }

        public WriteDataByIdentifierTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, ushort dataIdentifier, byte[] data, int priority)
            : base(provider, ta, taType, suppressPositiveResponse, priority)
        {
            this.dataIdentifier = dataIdentifier;
            this.data = data;
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.WriteDataByIdentifier;
        }

        /// <summary>
        /// DataIdentifier selects the record in the node and DataRecord is its new content. With
        /// SuppressPositiveResponse set, a node that writes the record sends no positive answer.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((IWriteDataByIdentifier)service).Request(new WriteDataByIdentifier.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                DataIdentifier = dataIdentifier,
                DataRecord = data
            });
        }
    }
}
