/*
 * Chassis ID and brand text, the raw message bytes and an exception slot.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IChassisIdentification
    {
        Exception Exception { get; }
        String ChassisId { get; }
        String Brand { get; }
        Byte[] MessageData { get; }
    }
}
