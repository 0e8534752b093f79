/*
 * Lists the known parameter metadata versions and maps each one to its data definition version:
 * 2.2 to V12 and 2.3 to V13. Any other version string throws NotSupportedException.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    internal static class ParameterMetadataVersion
    {
        public static XmlVersion V22 { get { return new XmlVersion("2.2", ParameterMetadata2_2.Namespace.ToString()); } }

        public static XmlVersion V23 { get { return new XmlVersion("2.3", "http://esw.torronix.com/parametermetadata/2_3"); } }

        public static XmlVersion GetDataDefinitionVersion(XmlVersion parameterMetadataVersion)
        {
            // The comparison is exact and ordinal, so "2.20" is not treated as "2.2".
            if (parameterMetadataVersion.Version == "2.2")
            {
                return DataDefinitionVersion.V12;
            }
            else if (parameterMetadataVersion.Version == "2.3")
            {
                return DataDefinitionVersion.V13;
            }

            throw new NotSupportedException(string.Format("Unknown ParameterMetadata version: {0}.", parameterMetadataVersion));

        }
    }
}
