using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// A diagnostic trouble code reported by one J1939 node, with the DM message it came from as
    /// its status.
    /// </summary>
    public interface IJ1939Fault : IFault, IEquatable<IJ1939Fault>
    {
        new IJ1939FaultId Id { get; }

        IJ1939NodeId NodeId { get; }

        J1939Status DtcStatus { get; }

        string Caption { get; }

        byte Counter { get; }
    }
}
