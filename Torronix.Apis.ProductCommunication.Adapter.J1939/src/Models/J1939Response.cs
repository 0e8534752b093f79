/*
 * Serializable holder for the raw bytes of a J1939 response, keeping the same array that was
 * passed in.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    [Serializable]
    internal class J1939Response : IJ1939Response
    {
        public J1939Response(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
