/*
 * Serializable holder for the raw bytes of a J1939 request, keeping the same array that was passed
 * in.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    [Serializable]
    internal class J1939Request : IJ1939Request
    {
        public J1939Request(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
