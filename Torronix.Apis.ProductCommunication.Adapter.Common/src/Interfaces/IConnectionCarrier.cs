/*
 * Mutable holder of the APCI connection, so it can be replaced in place.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    public interface IConnectionCarrier
    {
        IConnection Connection { get; set; }
    }
}
