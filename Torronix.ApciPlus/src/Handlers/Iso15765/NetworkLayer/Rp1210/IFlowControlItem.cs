/*
 * Holds mutable block size, minimum separation time and an activation flag as flow-control
 * settings.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.Rp1210
{
    interface IFlowControlItem
    {
        byte BlockSize { get; set; }
        byte SeparationTimeMin { get; set; }
        bool IsActivated { get; set; }
    }
}
