using System;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Which DTC lists a J1939 fault request asks each node for, one bit per diagnostic message.
    /// RequestPgn asks for every list by PGN request.
    /// </summary>
    [Flags]
    public enum J1939FaultProperties
    {
        Active = 1,
        PreviouslyActive = 1 << 1,
        Pending = 1 << 2,
        EmissionActive = 1 << 3,
        EmissionPreviouslyActive = 1 << 4,
        EmissionPending = 1 << 5,
        EmissionPermanent = 1 << 6,
        RequestPgn = Active | PreviouslyActive | Pending | EmissionActive | EmissionPreviouslyActive | EmissionPending | EmissionPermanent
    }
}
