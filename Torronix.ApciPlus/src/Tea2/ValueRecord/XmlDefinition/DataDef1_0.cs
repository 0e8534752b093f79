/*
 * Holds the XML names of the Tea2 data definition 1.0 format, in which Tea2 value records export
 * their definitions: scalars, enums, arrays, axes and matrices with their limits and units.
 * Element names are bound to the format's namespace; attribute names are unqualified.
 */
using System.Xml.Linq;

namespace Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition
{
    /// <summary>
    /// The namespace for Tea2 DataDefinition version 1.0.
    /// </summary>
    internal static class DataDef1_0
    {
        public static readonly XNamespace Namespace = "http://esw.torronix.com/datadefinition/1_0";

        /// <summary>
        /// Names of Elements
        /// </summary>
        public static class Elem
        {
            public static readonly XName Array = Namespace + "Array";
            public static readonly XName ArrayElement = Namespace + "ArrayElement";
            public static readonly XName Axis = Namespace + "Axis";
            public static readonly XName AxisElement = Namespace + "AxisElement";
            public static readonly XName DimensionElement = Namespace + "DimensionElement";
            public static readonly XName Enum = Namespace + "Enum";
            public static readonly XName LeafElement = Namespace + "LeafElement";
            public static readonly XName Matrix = Namespace + "Matrix";
            public static readonly XName MatrixDimension = Namespace + "MatrixDimension";
            public static readonly XName MatrixLeaf = Namespace + "MatrixLeaf";
            public static readonly XName Scalar = Namespace + "Scalar";
            public static readonly XName Unit = Namespace + "Unit";
        }

        /// <summary>
        /// Names of Attribute.
        /// </summary>
        public static class Attr
        {
            public static readonly XName axis = "axis";
            public static readonly XName axisParameterCode = "axisParameterCode";
            public static readonly XName dataSize = "dataSize";
            public static readonly XName datatype = "datatype";
            public static readonly XName globalDataRef = "globalDataRef";
            public static readonly XName length = "length";
            public static readonly XName maxValue = "maxValue";
            public static readonly XName minValue = "minValue";
            public static readonly XName numberOfDecimals = "numberOfDecimals";
            public static readonly XName physicalDimensionDataRef = "physicalDimensionDataRef";
        }
    }
}
