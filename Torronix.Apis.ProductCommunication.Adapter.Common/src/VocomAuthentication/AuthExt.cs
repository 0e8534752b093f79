/*
 * Converts authentication messages to and from bytes. ToArray writes a request as a flat byte
 * array with every multi-byte number most significant byte first. FromBase64 decodes a base64
 * response, checks its header length against the data, then reads each field in order, only while
 * enough bytes remain. The response fields must appear in the order read here, because each read
 * starts where the previous one ended.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.VocomAuthentication
{
    using System;
    using System.Collections.Generic;
    using ApciPlus.AuthService;
    using ApciPlus.Utilities;

    static class AuthExt
    {
        /// <summary>
        /// Length fields are written as stored in the message, not computed from the arrays that
        /// follow, so the caller must keep each length equal to its array's size. A null array
        /// makes AddRange throw ArgumentNullException.
        /// </summary>
        public static byte[] ToArray(this AuthReqMsg1 msg)
        {
            var array = new List<byte>
            {
                msg.header.version,
                msg.header.type
            };
            // Example: a header length of 0x0123 is written as the two bytes 0x01, 0x23.
            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.header.length, 2));

            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.sign_algorithm, 2));
            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.sign_length, 2));
            array.AddRange(msg.signature);
            // The nonce takes four bytes, unlike the two-byte length fields around it.
            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.nonce, 4));

            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.vocom_pemcert_length, 2));
            array.AddRange(msg.vocom_pemcert);
            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.firmware_version_length, 2));
            array.AddRange(msg.firmware_version);
            array.AddRange(BitConverterEx.GetBytesMSBFirst(msg.serial_number_length, 2));
            array.AddRange(msg.serial_number);
            return array.ToArray();
        }

        public static AuthRespMsg FromBase64(string base64Data)
        {
            // Null, empty or whitespace input yields null rather than a message. Malformed base64
            // makes Convert.FromBase64String throw FormatException.
            if (string.IsNullOrWhiteSpace(base64Data))
            {
                return null;
            }

            var data = Convert.FromBase64String(base64Data);
            // Four bytes are the minimum: the version, the type and the two-byte length.
            if (data.Length < 4)
            {
                throw new ArgumentException("Received data is too short.");
            }
            var msg = new AuthRespMsg {header = new AuthMsgHeader()};

            int offset = 0;
            msg.header.version = data[offset++];
            msg.header.type = data[offset++];
            msg.header.length = (ushort) BitConverterEx.ToUInt64BigEndian(data, offset, 2);
            offset += 2;

            // The header length counts the whole message, header included, and must equal the
            // decoded byte count exactly. Example: ten decoded bytes need the length bytes 0x00,
            // 0x0A.
            if (msg.header.length != data.Length)
            {
                throw new ArgumentException("Length specified in header is larger than received data.");

            }

            // From here on, each field is read only if it fits in the bytes left. A field that
            // does not fit keeps its default, which is zero for numbers and null for arrays.
            if (offset + 2 <= data.Length)
            {
                msg.sign_algorithm = (ushort)BitConverterEx.ToUInt64BigEndian(data, offset, 2);
                offset += 2;
            }

            if (offset + 2 <= data.Length)
            {
                msg.sign_length = (ushort)BitConverterEx.ToUInt64BigEndian(data, offset, 2);
                offset += 2;
            }

            // A zero sign_length yields an empty signature array and leaves the offset where it
            // is.
            if (offset + msg.sign_length <= data.Length)
            {
                msg.signature = new byte[msg.sign_length];
                Array.Copy(data, offset, msg.signature, 0, msg.sign_length);
                offset += msg.sign_length;
            }

            if (offset + 4 <= data.Length)
            {
                msg.nonce = (uint) BitConverterEx.ToUInt64BigEndian(data, offset, 4);
                offset += 4;
            }

            if (offset + 2 <= data.Length)
            {
                msg.auth_cert_length = (ushort)BitConverterEx.ToUInt64BigEndian(data, offset, 2);
                offset += 2;
            }

            if (offset + msg.auth_cert_length <= data.Length)
            {
                msg.auth_cert = new byte[msg.auth_cert_length];
                Array.Copy(data, offset, msg.auth_cert, 0, msg.auth_cert_length);
                offset += msg.auth_cert_length;
            }

            if (offset + 2 <= data.Length)
            {
                msg.ocsp_response_length = (ushort) BitConverterEx.ToUInt64BigEndian(data, offset, 2);
                offset += 2;
            }

            if (offset + msg.ocsp_response_length <= data.Length)
            {
                msg.ocsp_response = new byte[msg.ocsp_response_length];
                Array.Copy(data, offset, msg.ocsp_response, 0, msg.ocsp_response_length);
                offset += msg.ocsp_response_length;
            }

            if (offset + 1 <= data.Length)
            {
                msg.status = data[offset];
                offset++;
            }

            if (offset + 4 <= data.Length)
            {
                msg.dt = (uint) BitConverterEx.ToUInt64BigEndian(data, offset, 4);
                offset += 4;
            }

            // current_time is the last field, so the offset is not advanced after it.
            if (offset + 8 <= data.Length)
            {
                msg.current_time = BitConverterEx.ToUInt64BigEndian(data, offset, 8);
            }

            return msg;
        }
    }
}
