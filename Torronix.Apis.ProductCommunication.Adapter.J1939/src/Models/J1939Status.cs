namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Kind of DTC list a fault was read from, one value per diagnostic message.
    /// </summary>
    public enum J1939Status
    {
        Active,
        PreviouslyActive,
        Pending,
        EmissionRelatedActive,
        EmissionRelatedPreviouslyActive,
        EmissionRelatedPending,
        EmissionPermanent
    }
}
