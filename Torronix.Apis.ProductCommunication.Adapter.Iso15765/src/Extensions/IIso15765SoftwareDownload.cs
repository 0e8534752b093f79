using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Software download to one ISO15765 node, run from programming specifications given as XML.
    /// </summary>
    internal interface IIso15765SoftwareDownload : ISoftwareDownload
    {
        /// <summary>
        /// Adds the package described by the programming specification; packages must be added
        /// before ExecuteAsync.
        /// </summary>
        void AddPackage(string programmingSpecificationXml);
    }
}
