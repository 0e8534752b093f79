using System;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces
{
    /// <summary>
    /// Represents anything that carries its own identifier and the correlation id of the request it belongs to.
    /// </summary>
    public interface IIdentifiable
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        Guid Identifier { get; }

        /// <summary>
        /// Gets the correlation id, shared by a request and everything that answers it.
        /// </summary>
        Guid CorrelationId { get; }
    }
}
