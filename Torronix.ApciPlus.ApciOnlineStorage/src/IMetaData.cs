/*
 * Describes request metadata: the correlation id is read-only, while the version, locale and
 * architecture fields are settable.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public interface IMetaData
    {
        string ApciVersion { get; set; }

        string CorrelationId { get; }

        string DatabaseVersion { get; set; }

        string Locale { get; set; }

        string Architecture { get; set; }
    }
}
