/*
 * Reads one memory range of a node (ISO 14229 service 0x23). A Tea2Plus memory address is sent as
 * five bytes: the memory identifier, then the 32-bit address; the size takes
 * Tea2PlusMemoryRange.SizeByteLength bytes. Data is the answer's data record.
 */
using System;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ReadMemoryByAddress = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadMemoryByAddress;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ReadMemoryByAddressTask : ServiceTask
    {
        /// <summary>
        /// One memory identifier byte followed by the four bytes of the 32-bit address, matching
        /// how SendRequest packs Address.
        /// </summary>
        internal const byte BytesInAddress = 5;

        /// <summary>
        /// Both constructors address the node physically; this one takes the source address
        /// explicitly, the other gets its application layer from a provider.
        /// </summary>
        public ReadMemoryByAddressTask(IDiagnosticServices appLayer, ushort sa, ushort ta, Tea2PlusMemoryRange range, int priority)
            : base(appLayer, sa, ta, TAType.Physical, false, priority)
        {
            Range = range;
        }

        public ReadMemoryByAddressTask(IApplicationLayerProvider provider, ushort ta, Tea2PlusMemoryRange range, int priority)
            : base(provider, ta, TAType.Physical, false, priority)
        {
            Range = range;
        }

        /// <summary>
        /// ReadDataTask uses this range as the key under which Data is stored.
        /// </summary>
        public Tea2PlusMemoryRange Range { get; }

        /// <summary>
        /// The bytes read; null until the node answered.
        /// </summary>
        public byte[] Data { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.ReadMemoryByAddress;
        }

        /// <summary>
        /// The cast to ulong comes before the shift because an int shifted by 32 is not shifted at
        /// all in C#; for example, memory identifier 0x02 and address 0x00001000 give 0x0200001000.
        /// </summary>
        protected override void SendRequest(IServiceBase service)
        {
            ((IReadMemoryByAddress)service).Request(new ReadMemoryByAddress.RequestParams
            {
                AddressInfo = AddressInfo,
                BytesInAddress = BytesInAddress,
                BytesInSize = Tea2PlusMemoryRange.SizeByteLength,
                Address = ((ulong)Range.Tea2PlusMemoryAddress.MemoryIdentifier << 32) | Range.Tea2PlusMemoryAddress.Address,
                Size = Range.Size
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as ReadMemoryByAddress.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            // A null record, or one shorter than the range, throws instead of returning, and the
            // exception message shows a null record as 0 bytes.
            if (confirm.DataRecord == null || confirm.DataRecord.Length < Range.Size)
            {
                throw new Exception(string.Format("Node {0:X} answered {1} bytes for memory range {2} of {3} bytes.",
                                                  TA, confirm.DataRecord?.Length ?? 0, Range.MemoryAddress, Range.Size));
            }

            // A longer record is cut to Range.Size; for a 16-byte range, a 20-byte record keeps
            // its first 16 bytes.
            byte[] data = new byte[Range.Size];
            Array.Copy(confirm.DataRecord, data, data.Length);
            // Data is set only after the full copy, so it stays null when no answer arrived or the
            // check above threw.
            Data = data;
            return true;
        }
    }
}
