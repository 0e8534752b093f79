/*
 * Data patch that also carries XML header and result documents and a settable encrypted symmetric
 * key.
 */
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Commands.DataSourceUpdate;

namespace Torronix.ApciPlus.DataUpdatePackage
{
    public interface IDataUpdatePackage : IDataPatch
    {
        XDocument Header { get; }
        XDocument Result { get; }
        byte[] EncryptedSymmetricKey { get; set; }
    }
}
