/*
 * Bit flags selecting what a Tea2Plus node request returns.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    using System;

    [Flags]
    public enum NodeProperties
    {
        None = 0x0,
        HardwareComponents = 0x1,
        SoftwareComponents = 0x2,
        DataComponents = 0x4,
        ChassisId = 0x8,
        NodeName = 0x10,
        NodeNameCaption = 0x20,
        VIN = 0x40,
        ComponentCaptions = 0x80,
        PhysicalAddress = 0x100,
        /// <summary>
        /// AllExceptCaptions is the complement of 0xA0, so every other bit is set and its int value
        /// is -161. AllWithCaptions sets only the low 16 bits.
        /// </summary>
        AllExceptCaptions = ~(NodeNameCaption | ComponentCaptions),
        AllWithCaptions = 0xFFFF
    }
}
