using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    /// <summary>
    /// Provides methods for getting information from communication carrier
    /// </summary>
    internal interface IArchitectureAnalyzer
    {
        /// <summary>
        /// Detects the correct Factory corresponding to the ecu architecture version
        /// </summary>
        /// <param name="connection">Communication class</param>
        /// <returns>Correct factory for the architecture type</returns>
        IFactory DetectFactory(IConnection connection);
    }
}
