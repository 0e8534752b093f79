using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Faults of one J1939 fault read.
    /// </summary>
    public interface IJ1939FaultResults : IFaultResults
    {
    }
}
