namespace Torronix.Apis.Domain.Faults
{
    /// <summary>
    /// Identifies a fault within its node; each architecture has its own identifier type.
    /// </summary>
    public interface IFaultIdentifier
    {
    }
}
