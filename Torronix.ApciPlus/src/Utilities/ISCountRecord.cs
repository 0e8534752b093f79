/*
 * Declares an internal hex record type that exposes an integer Count.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    internal interface ISCountRecord : IHexRecord
    {
        Int32 Count { get; }
    }
}
