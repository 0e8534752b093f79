/*
 * Wraps a filter of type T in NodeFilterMetadataBase and returns it typed through NodeFilter.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters
{
    internal class NodeFilterMetadata<T> : NodeFilterMetadataBase
    {
        public NodeFilterMetadata(T filter) : base(filter) { }

        public T? NodeFilter => (T?) this.filter;
    }
}
