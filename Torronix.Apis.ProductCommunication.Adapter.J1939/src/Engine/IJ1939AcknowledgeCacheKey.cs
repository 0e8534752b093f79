/*
 * Key for acknowledge cache entries, made of an address and a PGN and comparable with other keys.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public interface IJ1939AcknowledgeCacheKey : IEquatable<IJ1939AcknowledgeCacheKey>
    {
        byte Address { get; }
        int Pgn { get; }
    }
}
