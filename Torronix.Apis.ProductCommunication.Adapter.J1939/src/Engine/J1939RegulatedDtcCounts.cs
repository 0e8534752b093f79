namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// Data byte of each count in the regulated DTC counts message (DM29).
    /// </summary>
    public enum J1939RegulatedDtcCounts
    {
        EmissionPending = 0,
        Pending = 1,
        EmissionActive = 2,
        EmissionPreviouslyActive = 3,
        EmissionPermanent = 4
    }
}
