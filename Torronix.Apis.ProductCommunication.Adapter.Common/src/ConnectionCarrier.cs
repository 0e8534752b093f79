using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    ///     Class that connects an apciPlus connection to a symbol
    /// </summary>
    public sealed class ConnectionCarrier : IConnectionCarrier
    {
        /// <summary>
        ///     ApciPlus Connection
        /// </summary>
        public IConnection Connection { get; set; }
    }
}
