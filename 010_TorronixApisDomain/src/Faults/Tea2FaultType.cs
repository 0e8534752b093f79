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
    }
}
