using System.Collections.Generic;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Snapshot of an adapter's availability and of the protocols available at the time of the
    /// request. Use Clone to keep a copy.
    /// </summary>
    public interface IAdapterStatus
    {
        /// <summary>
        /// Gets the availability status
        /// </summary>
        Availability Availability { get; }

        /// <summary>
        /// List of the available protocols at the time of the request
        /// </summary>
        IList<IProtocol> AvailableProtocols { get; }

        /// <summary>
        /// Creates a copy of this adapter status 
        /// </summary>
        /// <returns>The copy</returns>
        IAdapterStatus Clone();
    }
    
}
