/*
 * Requests a file transfer (ISO 14229 service 0x38) for one file path on the node and keeps the
 * maximum block length the node grants for the TransferData requests that follow.
 */
using System;
using System.Text;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using RequestFileTransfer = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestFileTransfer;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class RequestFileTransferTask : ServiceTask
    {
        private readonly ModeOfOperation modeOfOperation;
        private readonly string filePath;
        private readonly byte dataFormatIdentifier;
        private readonly ulong fileSizeUncompressed;
        private readonly ulong fileSizeCompressed;

        public RequestFileTransferTask(IApplicationLayerProvider provider, ushort ta, TAType taType, ModeOfOperation modeOfOperation, string filePath, byte dataFormatIdentifier, ulong fileSizeUncompressed, ulong fileSizeCompressed, int priority)
            : base(provider, ta, taType, false, priority)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            this.modeOfOperation = modeOfOperation;
            this.filePath = filePath;
            this.dataFormatIdentifier = dataFormatIdentifier;
            this.fileSizeUncompressed = fileSizeUncompressed;
            this.fileSizeCompressed = fileSizeCompressed;
        }

        /// <summary>
        /// The maximum length of a TransferData request (service id and block sequence counter
        /// included) the node accepts; 0 until the node answered.
        /// </summary>
        public ulong MaxBlockLength { get; private set; }

        /// <summary>
        /// The data format the node answered with.
        /// </summary>
        public byte GrantedDataFormatIdentifier { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.RequestFileTransfer;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((IRequestFileTransfer)service).Request(new RequestFileTransfer.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                ModeOfOperation = (byte)modeOfOperation,
                FilePathAndName = Encoding.ASCII.GetBytes(filePath),
                DataFormatIdentifier = dataFormatIdentifier,
                FileSizeParameterLength = SizeLength(Math.Max(fileSizeUncompressed, fileSizeCompressed)),
                FileSizeUnCompressed = fileSizeUncompressed,
                FileSizeCompressed = fileSizeCompressed
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as RequestFileTransfer.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            MaxBlockLength = confirm.MaxNumberOfBlockLength;
            GrantedDataFormatIdentifier = confirm.DataFormatIdentifier;
            return true;
        }

        /// <summary>
        /// The number of bytes that holds the size (at least 1).
        /// </summary>
        internal static byte SizeLength(ulong size)
        {
            byte length = 1;
            while (length < 8 && (size >> (8 * length)) != 0)
            {
                length++;
            }

            return length;
        }
    }
}
