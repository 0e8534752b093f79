/*
 * Turns an outgoing ISO 13400 frame into one log line. The constructor first shortens Transfer
 * Data diagnostic messages when LogOffice.DisableDataTransferLogging is set, and records that it
 * did so. ToString then checks the frame against its header and picks a diagnostic-message layout
 * or a routing-activation-request layout. Anything else falls back to a raw filtered dump. All
 * parsing reads fixed offsets: payload type in bytes 2 and 3, payload length in bytes 4 to 7,
 * source address at 8 and target address at 10.
 */
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class DoipSendMessage
    {
        private readonly byte[] data;
        private readonly bool isTruncated;
        private const int DoipHeaderLength = 8;
        private const int DiagnosticMessageHeaderLength = 12;
        private const byte DoipFirstPattern = 0x02;
        private const byte DoipSecondPattern = 0xFD;
        private const ushort FunctionalAddress = 0xEFFF;
        private const byte TransferDataServiceId = 0x36;

        public DoipSendMessage(byte[] data)
        {
            // Truncate replaces only the parameter with a shorter copy, so the caller's array is
            // left as it was and only the logged bytes shrink.
            isTruncated = Truncate(ref data);
            this.data = data;
        }

        private static bool Truncate(ref byte[] data)
        {
            if (LogOffice.DisableDataTransferLogging && IsOkTransferData(data))
            {
                // Keeps the 12 header bytes plus the service ID and the one byte after it, so a
                // 4,000-byte Transfer Data frame logs as 14 bytes.
                data = data.Take(DiagnosticMessageHeaderLength + 2).ToArray();
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            if (IsOkDoipMessage())
            {
                // IsDiagnosticMessage reads only bytes 2 and 3, and IsOkDoipMessage has already
                // shown that they exist, either by the length test or because a truncated frame
                // keeps 14 bytes.
                if (IsDiagnosticMessage(data))
                {
                    return FormatDiagnosticMessage();
                }
                if (IsRoutingActivationRequest())
                {
                    return FormatRoutingActivationRequest();
                }
            }

            return "SND " + LogOffice.Filter(data, isHexData: true, isRawDoip: true);
        }

        private string FormatRoutingActivationRequest()
        {
            ushort sa = (ushort)BitConverterEx.ToUInt64(data, 8, 2, true);
            StringBuilder sb = new StringBuilder();
            sb.Append("");
            sb.Append("SND ");
            sb.Append(string.Format("{0:x4} ", sa));
            sb.Append(PayloadType.RoutingActivationRequest);
            sb.Append(" ");
            sb.Append(LogOffice.Filter(data.Skip(10).ToArray(), isHexData: true, isRawDoip: false));
            return sb.ToString();
        }

        private string FormatDiagnosticMessage()
        {
            ushort sa = (ushort)BitConverterEx.ToUInt64(data, 8, 2, true);
            ushort ta = (ushort)BitConverterEx.ToUInt64(data, 10, 2, true);
            StringBuilder sb = new StringBuilder();
            sb.Append("SND ");
            sb.Append(string.Format("{0:x4} ", sa));
            // Example: target 0xefff prints as "FUNC efff", and any other target, such as 0x1001,
            // prints as "PHYS 1001".
            if (ta == FunctionalAddress)
            {
                sb.Append("FUNC ");
            }
            else
            {
                sb.Append("PHYS ");
            }
            sb.Append(string.Format("{0:x4} ", ta));
            sb.Append(LogOffice.Filter(data.Skip(DiagnosticMessageHeaderLength).ToArray(), isHexData: true, isRawDoip: false));
            return sb.ToString();
        }

        private static bool IsDoipMessage(byte[] data)
        {
            // The length test runs first, so the byte checks here and IsTransferData's read of
            // index 12 never run past the end of a short array.
            return data.Length > DiagnosticMessageHeaderLength &&
                data[0] == DoipFirstPattern &&
                data[1] == DoipSecondPattern;
        }

        private static bool IsDiagnosticMessage(byte[] data)
        {
            return data[2] == (byte)((int)PayloadType.DiagnosticMessage >> 8) &&
                data[3] == (byte)((int)PayloadType.DiagnosticMessage & 0xFF);
        }

        private static bool IsTransferData(byte[] data)
        {
            return data[DiagnosticMessageHeaderLength] == TransferDataServiceId;
        }

        private static bool IsOkTransferData(byte[] data)
        {
            return IsDoipMessage(data) &&
                IsDiagnosticMessage(data) &&
                IsTransferData(data);
        }

        private bool IsRoutingActivationRequest()
        {
            return data[2] == 0 &&
                data[3] == (byte)((int)PayloadType.RoutingActivationRequest);
        }

        private bool IsOkDoipMessage()
        {
            // A truncated frame no longer matches the length field in its header, so the length
            // check below would reject it.
            if (isTruncated)
            {
                return true;
            }
            if (!IsDoipMessage(data))
            {
                return false;
            }
            // The frame is accepted only when exactly the number of bytes given in bytes 4 to 7
            // follow the 8-byte header; for example, a payload length of 6 needs a 14-byte array.
            int messageLength = (int)BitConverterEx.ToUInt64(data, 4, 4, true);
            return data.Skip(DoipHeaderLength).ToArray().Length == messageLength;
        }
    }
}
