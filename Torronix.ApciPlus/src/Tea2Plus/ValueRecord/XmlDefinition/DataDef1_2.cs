/*
 * Holds the XML attribute names of the Tea2Plus data definition format 1.2 (and 1.3, which keeps
 * them): the element names of a definition are built in the version's own namespace through
 * NamespaceAppender.
 * Element names are bound to the format's namespace; attribute names are unqualified.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for DataDefinition version 1.2.
    /// </summary>
    internal static class DataDef1_2
    {
        public static readonly XNamespace Namespace = "http://esw.torronix.com/datadefinition/1_2";

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            public static readonly XName axisParameter = "axisParameter";
            public static readonly XName constantName = "constantName";
            public static readonly XName datatype = "datatype";
            public static readonly XName globalDataRef = "globalDataRef";
            public static readonly XName length = "length";
            public static readonly XName maxValue = "maxValue";
            public static readonly XName name = "name";
            public static readonly XName startBit = "startBit";
            public static readonly XName size = "size";
            public static readonly XName inputValidation = "inputValidation";
            public static readonly XName minValue = "minValue";
            public static readonly XName numberOfDecimals = "numberOfDecimals";
            public static readonly XName value = "value";
        }
    }
}
