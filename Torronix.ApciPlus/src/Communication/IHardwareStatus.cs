namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Hardware status of an adapter, as returned for a connection. Adapters return their own
    /// kind of status, for instance the RP1210 byte pairs or the DoIP connection states.
    /// </summary>
    public interface IHardwareStatus
    {
    }
}
