/*
 * Byte data with a 64-bit length and a Release call.
 */
using System;

namespace Torronix.ApciPlus.DataUpdatePackage
{
    public interface IMessageEntry
    {
        byte[] Data { get; }
        Int64 Length { get; }
        void Release();
    }
}
