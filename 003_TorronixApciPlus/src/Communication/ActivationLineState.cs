using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Diagnostics;
using Torronix.ApciPlus.Mdf;
using Torronix.ApciPlus.Mdf.Bl;
using Torronix.ApciPlus.Virtual.Domain.Utility;
using Torronix.ApciPlus.Virtual.Domain.VirtualVehicle;
using Torronix.ApciPlus.Extensions.Logging;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// State of the adapter's activation line, as read and set through IIpAdapter.
    /// </summary>
    public enum ActivationLineState
    {
        Inactive,
        Active,
    }
}
