/*
 * Exposes a file repository as a data stream source, returning the repository's file for each
 * stream identifier without caching or checks.
 */
using Torronix.Apis.Fido;
using Torronix.ApciPlus.Architecture;

namespace Torronix.Apis.ProductCommunication.Adapter.Common {

    /// <summary>
    /// Stream repository
    /// </summary>
    internal class FidoStreamAdapter : IDataStreamSource {
        public FidoStreamAdapter(IFileRepositoryReader repository) {
            this.repository = repository;
        }

        private readonly IFileRepositoryReader repository;

        public System.IO.Stream GetStream(string streamId) => repository.GetFile(streamId);
    }
}
