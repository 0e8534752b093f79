/*
 * Exposes resend counts per channel. Physical statistics are indexed by a 16-bit physical address,
 * the functional channel has a single entry, and Clone returns another channel statistics object.
 */
using System;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    public interface IIso15765ChannelStatistics
    {
        IIso15765ChannelStatistics Clone();

        long NumberOfResends { get; }
    }

    public interface IIso15765PhysicalStatistics
    {
        IIso15765ChannelStatistics  this[UInt16 physicalAddress] { get; }
    }

    public interface IIso15765Statistics
    {
        IIso15765PhysicalStatistics PhysicalStatistics { get; }

        IIso15765ChannelStatistics FunctionalStatistics { get; }
    }

    public interface IIso15765Statisticable
    {
        IIso15765Statistics Statistics { get; }
    }
}
