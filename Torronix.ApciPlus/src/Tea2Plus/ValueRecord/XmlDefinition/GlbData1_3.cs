/*
 * Holds the XML names of the global-data 1.3 format that DiagnosticObjectGlobalDataSource1_3 uses
 * to find units, dimensions, formulas, enums and groups and to read their children. Element names
 * are bound to the format's namespace. Attribute names carry no namespace, following the XML rule
 * that unprefixed attributes belong to no namespace. Plain string copies of both sets sit in
 * private nested classes.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for Diagnostic Object Global Data version 1.3
    /// from General Stuff.
    /// </summary>
    internal static class GlbData1_3
    {
        /// <summary>
        /// Every element lookup depends on this value. XName equality compares both namespace and
        /// local name, so a file whose elements use another namespace matches none of the Elem
        /// names and yields empty dictionaries.
        /// </summary>
        public static readonly XNamespace Namespace = "http://esw.torronix.com/diagnosticobjectglobaldata/1_3";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            /// <summary>
            /// Each name is built once by combining the namespace with a local name, and lookups
            /// reuse these static instances.
            /// </summary>
            public static readonly XName InternalToPhys = Namespace + "InternalToPhys";
            public static readonly XName EnumValue = Namespace + "EnumValue";
            public static readonly XName DataSize = Namespace + "DataSize";
            public static readonly XName Name = Namespace + "Name";
            public static readonly XName Text = Namespace + "Text";
            /// <summary>
            /// Serves both as the top-level formula item and as the expression child inside each
            /// formula.
            /// </summary>
            public static readonly XName Formula = Namespace + "Formula";
            public static readonly XName Category = Namespace + "Category";
            public static readonly XName Unit = Namespace + "Unit";
            /// <summary>
            /// Also used twice: for top-level dimension items and for the child of a unit that
            /// refers to one through globalDataRef.
            /// </summary>
            public static readonly XName PhysicalDimension = Namespace + "PhysicalDimension";
            public static readonly XName Enum = Namespace + "Enum";
            public static readonly XName DiagnosticObjectGroup = Namespace + "DiagnosticObjectGroup";
            public static readonly XName OffsetSIToUnit = Namespace + "OffsetSIToUnit";
            public static readonly XName FactorSIToUnit = Namespace + "FactorSIToUnit";
            public static readonly XName InvertCalculationSIToUnit = Namespace + "InvertCalculationSIToUnit";
            public static readonly XName UnitGroup = Namespace + "UnitGroup";
            public static readonly XName DeltaNumberOfDecimal = Namespace + "DeltaNumberOfDecimal";
            public static readonly XName DiagnosticObjectGlobalData = Namespace + "DiagnosticObjectGlobalData";
            public static readonly XName Identifier = Namespace + "Identifier";
            /// <summary>
            /// CaptionRef holds a numeric caption id and Caption a default text. Both appear under
            /// Name and under an enum value's Text.
            /// </summary>
            public static readonly XName CaptionRef = Namespace + "CaptionRef";
            public static readonly XName Caption = Namespace + "Caption";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            /// <summary>
            /// These names are unqualified, so they match attributes written without a prefix.
            /// Combining them with Namespace would make every Attribute lookup return null.
            /// </summary>
            public static readonly XName value = "value";
            public static readonly XName id = "id";
            public static readonly XName version = "version";
            public static readonly XName schemaVersion = "schemaVersion";
            public static readonly XName globalDataRef = "globalDataRef";
            public static readonly XName type = "type";
            public static readonly XName stage = "stage";
            public static readonly XName issue = "issue";
        }

        /// <summary>
        /// Attribute names as strings.
        /// </summary>
        private static class Attribute
        {
            /// <summary>
            /// The same attribute names as compile-time constant strings, for places where an XName
            /// cannot be used, such as switch labels.
            /// </summary>
            public const string value = "value";
            public const string id = "id";
            public const string version = "version";
            public const string schemaVersion = "schemaVersion";
            public const string globalDataRef = "globalDataRef";
            public const string type = "type";
            public const string stage = "stage";
            public const string issue = "issue";
        }

        /// <summary>
        /// Element names as strings.
        /// </summary>
        private static class Element
        {
            /// <summary>
            /// Local element names as constant strings without the namespace. On their own they do
            /// not identify an element in a namespaced document.
            /// </summary>
            public const string InternalToPhys = "InternalToPhys";
            public const string EnumValue = "EnumValue";
            public const string DataSize = "DataSize";
            public const string Name = "Name";
            public const string Text = "Text";
            public const string Formula = "Formula";
            public const string Category = "Category";
            public const string Unit = "Unit";
            public const string PhysicalDimension = "PhysicalDimension";
            public const string Enum = "Enum";
            public const string DiagnosticObjectGroup = "DiagnosticObjectGroup";
            public const string OffsetSIToUnit = "OffsetSIToUnit";
            public const string FactorSIToUnit = "FactorSIToUnit";
            public const string InvertCalculationSIToUnit = "InvertCalculationSIToUnit";
            public const string UnitGroup = "UnitGroup";
            public const string DeltaNumberOfDecimal = "DeltaNumberOfDecimal";
            public const string DiagnosticObjectGlobalData = "DiagnosticObjectGlobalData";
            public const string Identifier = "Identifier";
            public const string CaptionRef = "CaptionRef";
            public const string Caption = "Caption";
        }
    }
}
