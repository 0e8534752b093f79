using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Identity of a J1939 fault: the SPN as identifier together with the FMI.
    /// </summary>
    public interface IJ1939FaultId : IFaultId
    {
        byte Fmi { get; }

        int Identifier { get; }
    }
}
