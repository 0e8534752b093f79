/*
 * Base for received DoIP messages that turns the raw frame into one log line. The constructor
 * copies the relevant bytes out of the caller's buffer. When data-transfer logging is disabled, it
 * keeps only the start of diagnostic TransferData frames. FormatData then validates the header and
 * picks a layout by payload type, falling back to a plain hex dump.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400 {
    using System;
    using System.Linq;

    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Utilities;

    internal abstract class DoipRcvMessageBase {
        /// <summary>
        /// The generic DoIP header: protocol version and its inverse, a 2-byte payload type and a
        /// 4-byte payload length.
        /// </summary>
        const int DoipHeaderLength = 8;

        /// <summary>
        /// 8 bytes DoIP header, 2 bytes source address, 2 bytes target address
        /// </summary>
        const int DiagnosticMessageHeaderLength = 12;

        readonly bool isTruncated;
        readonly byte[] data;

        protected DoipRcvMessageBase(byte[] buffer, int startIndex, int dataLength) {
            // Truncate replaces the local buffer reference with a fresh copy, so the stored data
            // never aliases the caller's buffer.
            this.isTruncated = Truncate(ref buffer, startIndex, dataLength);
            this.data = buffer;
        }

        protected DoipRcvMessageBase(byte[] buffer)
            : this(buffer, 0, buffer.Length) {
        }

        static bool Truncate(ref byte[] data, int startIndex, int dataLength) {
            if (LogOffice.DisableDataTransferLogging && IsOkTransferData(data, startIndex, dataLength)) {
                // Keeps 14 bytes, the 12-byte diagnostic header plus the service byte and one more
                // byte, and reports that truncation happened.
                data = data.Skip(startIndex).Take(DiagnosticMessageHeaderLength + 2).ToArray();
                return true;
            }
            data = data.Skip(startIndex).Take(dataLength).ToArray();
            return false;
        }

        static bool IsDoipMessage(byte[] data, int startIndex, int dataLength) {
            // The frame must be longer than 12 bytes and start with 02 FD. Because of
            // short-circuiting, the later checks read index 12 only after this length check
            // passes.
            return dataLength > DiagnosticMessageHeaderLength && data[startIndex] == 0x02 && data[startIndex + 1] == 0xfd;
        }

        static bool IsDiagnosticMessage(byte[] data, int startIndex) {
            return data[startIndex + 2] == 0x80 && data[startIndex + 3] == 0x01;
        }

        static bool IsTransferData(byte[] data, int startIndex) {
            // 0x36 is the UDS TransferData service identifier, the first payload byte after the
            // two addresses.
            return data[startIndex + DiagnosticMessageHeaderLength] == 0x36;
        }

        static bool IsOkTransferData(byte[] data, int startIndex, int dataLength) {
            return IsDoipMessage(data, startIndex, dataLength)
                && IsDiagnosticMessage(data, startIndex)
                && IsTransferData(data, startIndex);
        }

        public override string ToString() {
            return this.FormatData();
        }

        private string FormatData() {
            if (this.IsOkDiagnosticMessage()) {
                // Payload types are compared byte by byte: 8001 is a diagnostic message, 8002 a
                // positive ack, 8003 a negative ack and 0006 a routing activation response. Any
                // other valid frame falls through to the hex dump.
                if (this.data[2] == 0x80 && this.data[3] == 0x01) {
                    return this.FormatDiagnosticMessage();
                }
                if (this.data[2] == 0x80 && this.data[3] == 0x02) {
                    return this.FormatPositiveAcknowledge();
                }
                if (this.data[2] == 0x80 && this.data[3] == 0x03) {
                    return this.FormatNegativeAcknowledge();
                }
                if (this.data[2] == 0x00 && this.data[3] == 0x06) {
                    return this.FormatRoutingactivAtionsResponse();
                }
            }

            return this.FormatMessage();
        }

        private string FormatMessage() {
            return "RCV " +
                ByteArrayStringFormatter.ByteArrayToFormattedString(this.data, this.data.Length, true, false);
        }

        private string FormatRoutingactivAtionsResponse() {
            // The offsets are read as in FormatHeader, but this line prints the value at offset 10
            // first.
            var sourceAddress = (ushort)BitConverterEx.ToUInt64(this.data, 8, 2, true);
            var targetAddress = (ushort)BitConverterEx.ToUInt64(this.data, 10, 2, true);

            return "RCV " + String.Format("{0:x4} ", targetAddress) +
                PayloadType.RoutingActivationResponse + " " + String.Format("{0:x4} ", sourceAddress) +
                LogOffice.Filter(this.data.Skip(DiagnosticMessageHeaderLength).ToArray(), true, false);
        }

        private string FormatNegativeAcknowledge() {
            var toLog = this.FormatHeader("NACK ");
            var data = this.data.Skip(DiagnosticMessageHeaderLength).ToArray();
            toLog += LogOffice.Filter(data, true, false);
            if (data.Length > 0) {
                // An empty payload prints no code; otherwise only the first payload byte is
                // decoded as a DoIp_Result.
                toLog += String.Format(" ({0})", (DoIp_Result)data[0]);
            }
            return toLog;
        }

        private string FormatPositiveAcknowledge() {
            return this.FormatHeader("ACK ") +
                LogOffice.Filter(this.data.Skip(DiagnosticMessageHeaderLength).ToArray(), true, false);
        }

        private string FormatHeader(string messageType) {
            var sourceAddress = (ushort)BitConverterEx.ToUInt64(this.data, 8, 2, true);
            var targetAddress = (ushort)BitConverterEx.ToUInt64(this.data, 10, 2, true);

            var message = messageType;
            message += String.Format("{0:x4} ", sourceAddress);
            // 0xEFFF marks a functional target address; every other target is labelled physical.
            if (targetAddress == 0xEFFF) {
                message += "FUNC ";
            }
            else {
                message += "PHYS ";
            }

            message += String.Format("{0:x4} ", targetAddress);
            return message;
        }

        private string FormatDiagnosticMessage() {
            return this.FormatHeader("RCV ") +
                LogOffice.Filter(this.data.Skip(DiagnosticMessageHeaderLength).ToArray(), true, false);
        }

        private bool IsOkDiagnosticMessage() {
            // A truncated frame was already validated as a DoIP diagnostic message in the
            // constructor. Its length field no longer matches the kept bytes, so the checks below
            // would reject it.
            if (this.isTruncated) {
                return true;
            }
            if (this.data.Length <= DiagnosticMessageHeaderLength) {
                return false;
            }
            /*
             * validate header
             */
            if (this.data[0] != 0x2 || this.data[1] != 0xfd) {
                return false;
            }
            // The 4-byte length at offset 4 must equal the byte count after the 8-byte header
            // exactly, so a 13-byte frame needs a length of 5.
            var payloadLength = (int)BitConverterEx.ToUInt64(this.data, 4, 4, true);
            if (this.data.Skip(DoipHeaderLength).ToArray().Length != payloadLength) {
                return false;
            }
            return true;
        }
    }
}
