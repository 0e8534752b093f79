/*
 * The package programmed into one Tea2Plus node, read from its programming specification XML:
 *
 *   <SoftwarePackage HardwarePartNumber="..." DoipEnabled="true|false"
 *                    MaximumHardResetMs="..." MaximumCheckProgrammingDependenciesMs="...">
 *     <TargetNode NodeFamily="..." NodeType="..." NodePosition="..." HardwarePartNumber="..." />
 *     <SecondaryBootloader ...same attributes and data as Software... />
 *     <Software ModuleType="ApplicationSoftware" MemoryIdentifier="0x01" Signature="0A1B..."
 *               SaveSignature="1" AddressOffset="0x00000000">
 *       <HexDataStream StreamId="..." RecordType="IntelHex|SRecord" />
 *       <HexData RecordType="IntelHex|SRecord">:10000000...</HexData>
 *       <BinaryDataStream StreamId="..." StartAddress="0x..." CompressionMethod="0"
 *                         EncryptionMethod="0" UncompressedSize="..." />
 *       <BinaryData StartAddress="0x..." ...>base64</BinaryData>
 *     </Software>
 *   </SoftwarePackage>
 *
 * Stream ids are resolved through the data stream source given to CreateFromXml. Numbers are
 * decimal, or hexadecimal with a 0x prefix; ModuleType is a Tea2Plus ModuleType name or number.
 * Attributes left out keep their defaults (0, null, no address offset, no compression).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload
{
    /// <summary>
    /// Holds one parsed package. Sizes and address bounds are computed from Softwares on every
    /// read. SecondaryBootloader is kept apart from Softwares, but it is counted in TotalSize and
    /// disposed with them.
    /// </summary>
    public class SoftwarePackage : ISoftwarePackage
    {
        public SoftwarePackage()
        {
            // Both are created here so CreateFromXml can fill the timeouts and add modules without
            // null checks. The timeouts property has no setter, so this instance is the only one.
            PackageProgrammingTimeouts = new PackageProgrammingTimeouts();
            Softwares = new List<ISoftware>();
        }

        /// <summary>
        /// Reads the package from its programming specification. A hardware part number that is
        /// not empty replaces the one given in the XML.
        /// </summary>
        public static SoftwarePackage CreateFromXml(string programmingSpecificationXml, IDataStreamSource streamSource, string hardwarePartNumber)
        {
            // Null, empty and whitespace-only text are all refused with ArgumentNullException
            // before any parsing.
            if (string.IsNullOrWhiteSpace(programmingSpecificationXml))
            {
                throw new ArgumentNullException(nameof(programmingSpecificationXml));
            }

            // The child lookups below use plain names, so they only match elements that are in no
            // XML namespace.
            XElement root = XDocument.Parse(programmingSpecificationXml).Root;
            // An empty or null hardwarePartNumber falls back to the XML attribute, which is null
            // when absent. A missing DoipEnabled gives null, and text that is not a valid boolean
            // throws FormatException from the cast. DoipEnabled has a private setter, so this
            // initializer is the only place it is set.
            var package = new SoftwarePackage
            {
                HardwarePartNumber = string.IsNullOrEmpty(hardwarePartNumber) ? (string)root.Attribute("HardwarePartNumber") : hardwarePartNumber,
                DoipEnabled = (bool?)root.Attribute("DoipEnabled")
            };
            package.PackageProgrammingTimeouts.MaximumHardResetMs = ReadUInt(root, "MaximumHardResetMs");
            package.PackageProgrammingTimeouts.MaximumCheckProgrammingDependenciesMs = ReadUInt(root, "MaximumCheckProgrammingDependenciesMs");

            // TargetNode is optional: without it TargetNodeInfo stays null, and with several,
            // Element takes the first.
            XElement target = root.Element("TargetNode");
            if (target != null)
            {
                package.TargetNodeInfo = new TargetNodeInfo
                {
                    NodeFamily = (int?)ReadNullableUInt(target, "NodeFamily"),
                    NodeType = (int?)ReadNullableUInt(target, "NodeType"),
                    NodePosition = (int?)ReadNullableUInt(target, "NodePosition"),
                    HardwarePartNumber = (string)target.Attribute("HardwarePartNumber")
                };
            }

            // Only the first SecondaryBootloader element is read. It goes through the same reader
            // as each Software but is stored apart from Softwares.
            XElement secondaryBootloader = root.Element("SecondaryBootloader");
            if (secondaryBootloader != null)
            {
                package.SecondaryBootloader = ReadSoftware(secondaryBootloader, streamSource);
            }

            // Modules keep document order. With no Software elements the list stays empty and both
            // address bounds read as 0.
            foreach (XElement software in root.Elements("Software"))
            {
                package.Softwares.Add(ReadSoftware(software, streamSource));
            }

            return package;
        }

        public TargetNodeInfo TargetNodeInfo { get; set; }

        public IBootloader Bootloader { get; set; }

        public IList<ISoftware> Softwares { get; set; }

        public string HardwarePartNumber { get; set; }

        public PackageProgrammingTimeouts PackageProgrammingTimeouts { get; }

        public bool? DoipEnabled { get; private set; }

        public object SecurityData { get; set; }

        public ISoftware SecondaryBootloader { get; set; }

        /// <summary>
        /// Includes the secondary bootloader: modules of 100 and 200 bytes plus a 50-byte
        /// bootloader give 350 here and 300 from TotalSoftwareSize.
        /// </summary>
        public long TotalSize => AllSoftwares.Sum(s => s.TotalSize);

        public long TotalSoftwareSize => Softwares.Sum(s => s.TotalSize);

        /// <summary>
        /// The Count check keeps Min from throwing on an empty list. The secondary bootloader's
        /// addresses are not taken into account here or in HighSoftwareAddress.
        /// </summary>
        public uint LowSoftwareAddress => Softwares.Count == 0 ? 0 : Softwares.Min(s => s.LowAddress);

        public uint HighSoftwareAddress => Softwares.Count == 0 ? 0 : Softwares.Max(s => s.HighAddress);

        /// <summary>
        /// No validation time is given by the specification, so downloads estimate none.
        /// </summary>
        public ISoftwareProcessingTime SoftwareValidationTime => null;

        /// <summary>
        /// Disposes the secondary bootloader along with the modules, since AllSoftwares adds it
        /// when present.
        /// </summary>
        public void Dispose()
        {
            foreach (ISoftware software in AllSoftwares)
            {
                software.Dispose();
            }
        }

        /// <summary>
        /// Builds a new sequence on each access, so it reflects the current Softwares and
        /// SecondaryBootloader.
        /// </summary>
        private IEnumerable<ISoftware> AllSoftwares => SecondaryBootloader == null ? Softwares : Softwares.Concat(new[] { SecondaryBootloader });

        /// <summary>
        /// Reads the module attributes first, because each data child passes them or the offset to
        /// the load calls. It then feeds the children into the software in document order.
        /// </summary>
        private static Software ReadSoftware(XElement element, IDataStreamSource streamSource)
        {
            // ModuleType is parsed case-insensitively as a name or a number; a missing attribute
            // gives Invalid, and an unknown name throws ArgumentException. A missing Signature
            // gives null.
            var software = new Software
            {
                MemoryIdentifier = (byte)ReadUInt(element, "MemoryIdentifier"),
                Signature = ReadHexBytes((string)element.Attribute("Signature")),
                SaveSignature = (byte)ReadUInt(element, "SaveSignature"),
                ModuleType = (ModuleType)Enum.Parse(typeof(ModuleType), (string)element.Attribute("ModuleType") ?? nameof(ModuleType.Invalid), true)
            };
            // One offset applies to all data children of this element; it is 0 when absent.
            uint addressOffset = ReadUInt(element, "AddressOffset");

            foreach (XElement data in element.Elements())
            {
                // Any child element not named in the cases ends the whole package read with
                // FormatException.
                switch (data.Name.LocalName)
                {
                    case "HexDataStream":
                        software.Load(ReadRecordType(data), GetStream(streamSource, data), addressOffset, null,
                                      software.MemoryIdentifier, software.Signature, software.SaveSignature, software.ModuleType);
                        break;
                    case "HexData":
                        // Inline hex records are turned into an ASCII byte stream, so they take
                        // the same Load path as a referenced stream.
                        software.Load(ReadRecordType(data), new MemoryStream(Encoding.ASCII.GetBytes(data.Value)), addressOffset, null,
                                      software.MemoryIdentifier, software.Signature, software.SaveSignature, software.ModuleType);
                        break;
                    case "BinaryDataStream":
                        // The block address is the element's offset plus its own start:
                        // AddressOffset 0x08000000 and StartAddress 0x100 give 0x08000100.
                        software.AddBinaryBlock(addressOffset + ReadUInt(data, "StartAddress"), GetStream(streamSource, data),
                                                (byte)ReadUInt(data, "CompressionMethod"), (byte)ReadUInt(data, "EncryptionMethod"), ReadUncompressedSize(data));
                        break;
                    case "BinaryData":
                        // Inline base64 is decoded into a memory stream after surrounding
                        // whitespace is trimmed, then handled like a referenced binary stream.
                        software.AddBinaryBlock(addressOffset + ReadUInt(data, "StartAddress"), new MemoryStream(Convert.FromBase64String(data.Value.Trim())),
                                                (byte)ReadUInt(data, "CompressionMethod"), (byte)ReadUInt(data, "EncryptionMethod"), ReadUncompressedSize(data));
                        break;
                    default:
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown software data element '{0}'.", data.Name.LocalName));
                }
            }

            return software;
        }

        private static Stream GetStream(IDataStreamSource streamSource, XElement data)
        {
            // The source is checked only here, so a specification with only inline HexData and
            // BinaryData can be read with a null source.
            if (streamSource == null)
            {
                throw new ArgumentNullException(nameof(streamSource));
            }

            return streamSource.GetStream((string)data.Attribute("StreamId"));
        }

        private static RecordType ReadRecordType(XElement data)
        {
            // A missing RecordType means IntelHex; names match case-insensitively.
            return (RecordType)Enum.Parse(typeof(RecordType), (string)data.Attribute("RecordType") ?? nameof(RecordType.IntelHex), true);
        }

        /// <summary>
        /// -1 when not given, which lets uncompressed data count its own length.
        /// </summary>
        private static long ReadUncompressedSize(XElement data)
        {
            // The cast to long? keeps an absent value null so the fallback applies; a given value
            // is widened from uint.
            return (long?)ReadNullableUInt(data, "UncompressedSize") ?? -1;
        }

        private static uint ReadUInt(XElement element, string name)
        {
            // Absent or blank attributes read as 0, but malformed text still throws.
            return ReadNullableUInt(element, name) ?? 0;
        }

        private static uint? ReadNullableUInt(XElement element, string name)
        {
            // Whitespace-only text counts as absent.
            string text = ((string)element.Attribute(name))?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // The 0x prefix is matched in either case and the rest is parsed as hex: "0x1F" and
            // "0X1f" give 31, and " 42 " gives 42. Values outside the uint range throw
            // OverflowException.
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                       ? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                       : uint.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static byte[] ReadHexBytes(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            text = text.Trim();
            // Bytes are read as pairs of hex digits: "0A1B" gives {0x0A, 0x1B}. Whitespace between
            // pairs makes byte.Parse throw.
            var bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(text.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }
    }
}
