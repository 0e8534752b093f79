/*
 * Envelope of one request to the online storage server: the protocol version, the kind of request
 * and the serialized request data.
 */
namespace Torronix.ApciPlus.ClientCommunication
{
    internal class RequestWrapper
    {
        public int ProtocolVersion { get; set; }

        public RequestType RequestType { get; set; }

        /// <summary>
        /// The request object as serialized by SerializationUtility.
        /// </summary>
        public byte[] Data { get; set; }

        public override string ToString()
        {
            return string.Format("ProtocolVersion={0}, RequestType={1}, Data={2} bytes", ProtocolVersion, RequestType, Data == null ? 0 : Data.Length);
        }
    }
}
