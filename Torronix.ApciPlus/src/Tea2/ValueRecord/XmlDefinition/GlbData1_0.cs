/*
 * Holds the XML names of the Tea2 global data 1.0 format, in which Tea2 value records export the
 * units, physical dimensions and enums they refer to.
 * Element names are bound to the format's namespace; attribute names are unqualified.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for Tea2 Global Data version 1.0.
    /// </summary>
    internal static class GlbData1_0
    {
        public static readonly XNamespace Namespace = "http://esw.torronix.com/globaldata/1_0";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            public static readonly XName Caption = Namespace + "Caption";
            public static readonly XName Enum = Namespace + "Enum";
            public static readonly XName EnumValue = Namespace + "EnumValue";
            public static readonly XName Identifier = Namespace + "Identifier";
            public static readonly XName InternalToPhys = Namespace + "InternalToPhys";
            public static readonly XName Name = Namespace + "Name";
            public static readonly XName PhysicalDimension = Namespace + "PhysicalDimension";
            public static readonly XName Text = Namespace + "Text";
            public static readonly XName Unit = Namespace + "Unit";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            public static readonly XName globalDataRef = "globalDataRef";
            public static readonly XName id = "id";
            public static readonly XName value = "value";
        }
    }
}
