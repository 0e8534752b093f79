/*
 * Envelope of one answer from the online storage server: either the serialized result or, when
 * the server failed, its error message.
 */
namespace Torronix.ApciPlus.ClientCommunication
{
    internal class ResponseWrapper
    {
        /// <summary>
        /// Empty or null when the request succeeded.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The result as serialized by SerializationUtility.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
