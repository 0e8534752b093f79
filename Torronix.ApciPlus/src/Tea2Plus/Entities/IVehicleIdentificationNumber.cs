/*
 * VIN as raw message bytes, plus an exception slot.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IVehicleIdentificationNumber
    {
        Byte[] MessageData { get; }
        Exception Exception { get; }
    }
}
