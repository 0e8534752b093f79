/*
 * Holds the XML names of the Tea2Plus value format, in which value records export and import their
 * values: scalars with their unit, enums, booleans and arrays of elements.
 * Element names are bound to the format's namespace; attribute names are unqualified.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for Value version 1.0.
    /// </summary>
    internal static class Value
    {
        public static readonly XNamespace Namespace = "http://esw.torronix.com/value/1_0";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            public static readonly XName Array = Namespace + "Array";
            public static readonly XName Boolean = Namespace + "Boolean";
            public static readonly XName Element = Namespace + "Element";
            public static readonly XName Enum = Namespace + "Enum";
            public static readonly XName Member = Namespace + "Member";
            public static readonly XName Scalar = Namespace + "Scalar";
            public static readonly XName String = Namespace + "String";
            public static readonly XName Struct = Namespace + "Struct";
            public static readonly XName BitField = Namespace + "BitField";
            public static readonly XName Blob = Namespace + "Blob";
            public static readonly XName Value = Namespace + "Value";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            public static readonly XName name = "name";
            public static readonly XName unit = "unit";
            public static readonly XName unitGlobalDataRef = "unitGlobalDataRef";
        }
    }
}
