using Torronix.ApciPlus.Architecture.Commands.Fault;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Completion report of a J1939 fault read.
    /// </summary>
    public interface IJ1939FaultRequestAsyncCompletedArgs : IFaultRequestAsyncCompletedArgs
    {
    }
}
