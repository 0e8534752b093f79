/*
 * Names the four ISO 15765 protocol control information frame types and the timing types, with
 * None first so it is the default.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// N_PCI type
    /// </summary>
    internal enum N_PCItype
    {
        SingleFrame,
        FirstFrame,
        ConsecutiveFrame,
        FlowControl
    }

    /// <summary>
    /// Timing type 
    /// </summary>
    internal enum TimingType
    {
        None,
        TimingA,
        TimingB,
        TimingC
    }
}
