/*
 * Requests a download into a node's memory (ISO 14229 service 0x34) and keeps the maximum block
 * length the node grants for the TransferData requests that follow. A Tea2Plus memory address is
 * sent as five bytes (memory identifier, then the 32-bit address) and the size as four bytes; the
 * data format identifier tells the compression (high nibble) and encryption (low nibble).
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using RequestDownload = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestDownload;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class RequestDownloadTask : ServiceTask
    {
        internal const byte BytesInAddress = 5;
        internal const byte BytesInSize = 4;

        public RequestDownloadTask(IApplicationLayerProvider provider, ushort ta, byte memoryIdentifier, uint address, uint size,
                                   byte dataFormatIdentifier, int priority)
            : base(provider, ta, TAType.Physical, false, priority)
        {
            MemoryIdentifier = memoryIdentifier;
            Address = address;
            Size = size;
            DataFormatIdentifier = dataFormatIdentifier;
        }

        public byte MemoryIdentifier { get; }

        public uint Address { get; }

        public uint Size { get; }

        public byte DataFormatIdentifier { get; }

        /// <summary>
        /// The maximum length of a TransferData request granted by the node; 0 until it answered.
        /// </summary>
        public ulong MaxBlockLength { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.RequestDownload;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((IRequestDownload)service).Request(new RequestDownload.RequestParams
            {
                AddressInfo = AddressInfo,
                DataFormatIdentifyer = DataFormatIdentifier,
                BytesInAddress = BytesInAddress,
                BytesInSize = BytesInSize,
                Address = ((ulong)MemoryIdentifier << 32) | Address,
                Size = Size
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as RequestDownload.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            MaxBlockLength = confirm.MaxNumberOfBlockLength;
            return true;
        }
    }
}
