/*
 * Covariant builder: a builder of a derived type is usable as a builder of its base type.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    public interface IBuildable<out T>
    {
        Guid CorrelationID { get; set; }

        Guid Identifier { get; set; }

        T Build();
    }
}
