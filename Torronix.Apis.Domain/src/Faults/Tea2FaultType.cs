namespace Torronix.Apis.Domain.Faults
{
    /// <summary>
    /// Values 0 to 3 are fixed explicitly; keep them stable if these are stored or exchanged.
    /// </summary>
    public enum Tea2FaultType
    {
        Pid = 0,
        Sid = 1,
        Ppid = 2,
        Psid = 3,

        // The stored fault that marks invalidated software is a SID fault.
        Stored = Sid,
        Tea2InvalidationFaultType = Sid,

        // Names the J1587 adapter maps the driver's fault types to, in the same order.
        A = Pid,
        E = Sid,
        M = Ppid,
        S = Psid,
    }
}
