/*
 * Converts packages to bytes and back; Encoding exposes the text encoding used.
 */
using System.Text;

namespace Torronix.ApciPlus.DataUpdatePackage
{
    public interface IDataUpdatePackageSerializer
    {
        byte[] Serialize(IDataUpdatePackage dataUpdatePackage);
        IDataUpdatePackage Deserialize(byte[] serializedDataUpdatePackage);
        Encoding Encoding { get; }
    }
}
