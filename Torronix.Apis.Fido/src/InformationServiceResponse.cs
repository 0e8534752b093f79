/*
 * Turns the information service's XML reply into FileInfo entries in a single forward-only
 * XmlReader pass. Any parse failure is rethrown as a plain Exception that carries the whole reply
 * and the original error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Torronix.Apis.Fido
{

    internal class InformationServiceResponse
    {
        public InformationServiceResponse(string response)
        {
            ParseXml(response);
        }

        private void ParseXml(string xml)
        {
            try
            {
                // Files starts empty, so a reply without any DownloadDetailsType element yields an
                // empty list.
                Files = new List<FileInfo>();
                using (var stringReader = new StringReader(xml))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        while (xmlReader.Read())
                        {
                            // Name includes any namespace prefix, so only unprefixed
                            // DownloadDetailsType start tags match; their end tags are skipped.
                            // Inside each one, FileName, FileSize and Checksum are read in that
                            // order.
                            if (xmlReader.Name == "DownloadDetailsType" &&
                                xmlReader.NodeType != XmlNodeType.EndElement)
                            {
                                xmlReader.ReadToDescendant("FileName");
                                var filename = xmlReader.ReadElementContentAsString();

                                // ReadElementContentAsString leaves the reader on the node after
                                // the element, so the sibling search is needed only when another
                                // node sits in between.
                                if (xmlReader.Name != "FileSize")
                                {
                                    xmlReader.ReadToNextSibling("FileSize");
                                }

                                var fileSizeInBytes = xmlReader.ReadElementContentAsInt();

                                if (xmlReader.Name != "Checksum")
                                {
                                    xmlReader.ReadToNextSibling("Checksum");
                                }

                                // The value is parsed as a signed int and then cast, so a negative
                                // value wraps; for example, -1 becomes 4294967295 as a uint CRC32.
                                var crc32 = (uint) int.Parse(xmlReader.ReadElementContentAsString());

                                Files.Add(new FileInfo(filename, fileSizeInBytes, crc32));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Unable to parse information service response from {xml}. {e}");
            }
        }

        public List<FileInfo> Files { get; private set; }
    }
}
