namespace Torronix.ApciPlus.AuthService
{
    /// <summary>
    /// Common header of every message; type holds a MessageType value.
    /// </summary>
    public class AuthMsgHeader
    {
        public byte version;
        public byte type;
        public ushort length;
    };

    /**
     * Message format:
     * AuthMsgHeader header <- header.type = AuthReq1
     * 2 byte signature algorithm
     * 2 byte signature length
     * byte[]  signature
     * 4 byte nonce
     * 2 byte vocom pem cert length
     * byte[]  vocom pem cert
     * 2 byte firmware version length
     * byte[]  firmware version
     * 2 byte serial number length
     * byte[]  serial number
     */
    public class AuthReqMsg1
    {
        /// <summary>
        /// Each length field gives the byte count of the array that follows it and must match that
        /// array, e.g. a 64-byte signature needs sign_length 64.
        /// </summary>
        public AuthMsgHeader header;
        public ushort sign_algorithm;
        public ushort sign_length;
        public byte[] signature;
        /// <summary>
        /// The same nonce is expected back in AuthRespMsg.nonce, tying the response to this
        /// request.
        /// </summary>
        public uint nonce;
        public ushort vocom_pemcert_length;
        public byte[] vocom_pemcert;
        public ushort firmware_version_length;
        public byte[] firmware_version;
        public ushort serial_number_length;
        public byte[] serial_number;
    };

    /// <summary>
    /// Unlike AuthReqMsg1, this variant has no signature length field and adds an authentication
    /// token.
    /// </summary>
    public class AuthReqMsg2
    {
        public AuthMsgHeader header;
        public ushort sign_algorithm;
        public byte[] signature;
        public uint nonce;
        public ushort vocom_pemcert_length;
        public byte[] vocom_pemcert;
        public ushort firmware_version_length;
        public byte[] firmware_version;
        public ushort serial_number_length;
        public byte[] serial_number;
        public ushort authtoken_length;
        public string authtoken;
    };

    public class AuthRespMsg
    {
        public AuthMsgHeader header;
        public ushort sign_algorithm;
        public ushort sign_length;
        public byte[] signature;
        public ushort auth_cert_length;
        public byte[] auth_cert;
        public ushort ocsp_response_length;
        public byte[] ocsp_response;
        public uint nonce;
        /// <summary>
        /// status, dt and current_time are carried as received; nothing here interprets them.
        /// </summary>
        public byte status;
        public uint dt;
        public ulong current_time;
    };

    /// <summary>
    /// Message with header.type Init, carrying a single mode byte.
    /// </summary>
    public class AuthInitReqMsg
    {
        public AuthMsgHeader header;
        public byte mode;
    }
}
