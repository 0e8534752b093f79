/*
 * Result of an update check: whether a newer package exists, plus that package's version text and
 * size.
 */
namespace Torronix.Apis.VciService.Model
{
    public class UpdateInfo
    {
        public bool NewerPackageExists { get; set; }
        public string ServerPackageVersion { get; set; }
        public long ServerPackageSize { get; set; }
    }
}
