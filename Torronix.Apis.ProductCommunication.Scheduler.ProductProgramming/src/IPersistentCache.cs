using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// Keeps the state data of a programming operation under its operation id.
    /// </summary>
    internal interface IPersistentCache
    {
        /// <summary>
        /// Save state data in the cache
        /// </summary>
        void Save(Guid operationId, dynamic stateDataObj);

        /// <summary>
        /// Cleans the state data from the cache
        /// </summary>
        void Clear(Guid operationId);

        /// <summary>
        /// Extracts the state data from the cache
        /// </summary>
        dynamic Extract(Guid operationId);
    }
}
