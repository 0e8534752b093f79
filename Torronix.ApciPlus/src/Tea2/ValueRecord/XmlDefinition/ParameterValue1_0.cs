/*
 * Holds the XML names of the Tea2 parameter value 1.0 format, in which Tea2 value records export and
 * import their values: scalars, enums, arrays, axes and matrices.
 * Element names are bound to the format's namespace; attribute names are unqualified.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for Tea2 ParameterValue version 1.0.
    /// </summary>
    internal static class ParameterValue1_0
    {
        public static readonly XNamespace Namespace = "http://esw.torronix.com/parametervalue/1_0";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            public static readonly XName Array = Namespace + "Array";
            public static readonly XName ArrayElement = Namespace + "ArrayElement";
            public static readonly XName Axis = Namespace + "Axis";
            public static readonly XName AxisElement = Namespace + "AxisElement";
            public static readonly XName Caption = Namespace + "Caption";
            public static readonly XName Enum = Namespace + "Enum";
            public static readonly XName EnumValueCode = Namespace + "EnumValueCode";
            public static readonly XName Matrix = Namespace + "Matrix";
            public static readonly XName MatrixDimension = Namespace + "MatrixDimension";
            public static readonly XName MatrixElement = Namespace + "MatrixElement";
            public static readonly XName MatrixLeaf = Namespace + "MatrixLeaf";
            public static readonly XName Name = Namespace + "Name";
            public static readonly XName Scalar = Namespace + "Scalar";
            public static readonly XName Value = Namespace + "Value";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            public static readonly XName physicalDimensionDataRef = "physicalDimensionDataRef";
            public static readonly XName unit = "unit";
            public static readonly XName unitGlobalDataRef = "unitGlobalDataRef";
        }
    }
}
