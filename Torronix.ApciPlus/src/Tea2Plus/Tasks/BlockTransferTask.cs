/*
 * Sends data to the node with TransferData (ISO 14229 service 0x36) requests until the source is
 * exhausted. Each block holds at most MaxBlockLength - 2 bytes (the request's service id and block
 * sequence counter count towards the length the node grants). The counter starts at 1 and wraps
 * from 0xFF to 0x00. A block the node answers "busy" or "wrong sequence" for once more is sent
 * again unchanged; any other negative answer fails the task.
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;
using TransferData = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class BlockTransferTask : ServiceTask
    {
        private const int MaxResendsPerBlock = 3;

        private readonly Func<int, byte[]> read;
        private readonly TransferDataItems items = new TransferDataItems();
        private byte sequenceCounter = 1;
        private byte[] block;
        private bool isResend;
        private int resends;
        private ulong transfered;

        /// <param name="read">Gives at most the asked number of bytes; an empty array ends the transfer.</param>
        public BlockTransferTask(IApplicationLayerProvider provider, ushort ta, TAType taType, Func<int, byte[]> read, int priority)
            : base(provider, ta, taType, false, priority)
        {
            if (read == null)
            {
                throw new ArgumentNullException(nameof(read));
            }

            this.read = read;
        }

        /// <summary>
        /// The maximum length of one TransferData request granted by the node; set before the
        /// task runs.
        /// </summary>
        public ulong MaxBlockLength { get; set; }

        /// <summary>
        /// The number of bytes the node has accepted so far.
        /// </summary>
        public ulong Transfered => transfered;

        public TransferDataItems TransferDataItems => items;

        public override void Execute()
        {
            lock (Lock)
            {
                if (IsDone())
                {
                    return;
                }

                if (block == null)
                {
                    if (MaxBlockLength <= 2)
                    {
                        Set(new InvalidOperationException(string.Format("Block length {0} granted by {1:X} leaves no room for data.", MaxBlockLength, TA)));
                        return;
                    }

                    block = read((int)Math.Min(MaxBlockLength - 2, int.MaxValue)) ?? new byte[0];
                    if (block.Length == 0)
                    {
                        Set(TaskState.Completed);
                        return;
                    }
                }
            }

            base.Execute();
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.TransferData;
        }

        protected override void SendRequest(IServiceBase service)
        {
            items.CountSent(isResend);
            ((ITransferData)service).Request(new TransferData.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                BlockSequenceCounter = sequenceCounter,
                Data = block
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as TransferData.ConfirmParams;
            if (confirm == null || confirm.BlockSequenceCounter != sequenceCounter)
            {
                return false;
            }

            transfered += (ulong)block.Length;
            sequenceCounter = unchecked((byte)(sequenceCounter + 1));
            block = null;
            isResend = false;
            resends = 0;
            ResendRequest();
            return true;
        }

        protected override bool HandleNegativeConfirm(NegativeConfirmParams parameters, Iso14229NegativeResponseException exception)
        {
            var nrc = (NegativeResponseCode)exception.Nrc;
            if ((nrc == NegativeResponseCode.BusyRepeatRequest || nrc == NegativeResponseCode.WrongBlockSequenceCounter) &&
                resends < MaxResendsPerBlock)
            {
                resends++;
                isResend = true;
                ResendRequest();
                return true;
            }

            return false;
        }
    }
}
