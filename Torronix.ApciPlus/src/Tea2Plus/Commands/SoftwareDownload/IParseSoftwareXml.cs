/*
 * Reads hex or binary data from an XML reader, in element or stream form. The two hex readers take
 * a factory delegate that builds an IHexData from a stream and a long length.
 */
using System.IO;
using System.Xml;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload
{
    internal delegate IHexData CreateHexDataDelegate(Stream stream, long size);

    internal interface IParseSoftwareXml
    {
        void ReadHexDataStream(XmlReader reader, CreateHexDataDelegate createHexData);
        void ReadHexData(XmlReader reader, CreateHexDataDelegate createHexData);
        void ReadBinaryData(XmlReader reader);
        void ReadBinaryDataStream(XmlReader reader);
    }
}
