/*
 * Adapts the APCI library's architecture detection to the IArchitectureAnalyzer contract by
 * handing the connection to ArchitectureAnalyzer.DetectFactory, which picks the factory.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tools;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

using Connection = Torronix.ApciPlus.Communication.Connection;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Factories
{
    /// <summary>
    /// Apci implementation for ArchitectureAnalyzer class.
    /// </summary>
    public class ApciArchitectureAnalyzer : IArchitectureAnalyzer
    {
        /// <inheritdoc />
        public IFactory DetectFactory(IConnection connection)
        {
            // The as-cast yields null for any connection that is not the APCI Connection type.
            return ArchitectureAnalyzer.DetectFactory(connection as Connection);
        }
    }

}
