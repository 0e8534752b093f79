namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    /// <summary>
    /// Architecture specific choice of how much detail each fault of a fault request carries.
    /// </summary>
    public interface IFaultProperties
    {
    }
}
