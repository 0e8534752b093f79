/*
 * Parses a global-data XML string once into five dictionaries that map each item's id attribute to
 * its raw XElement: units, physical dimensions, formulas, enums and diagnostic object groups.
 * Every public getter checks its dictionary and throws KeyNotFoundException for an unknown id.
 * Otherwise it reads child elements or attributes of the stored element, parsing their text again
 * on each call through the LINQ to XML explicit conversions. Units point to physical dimensions
 * through a globalDataRef attribute, so an id returned by GetUnitPhysicalDimension can be passed
 * to the physical-dimension getters. Enum values and names come back as small nested wrappers that
 * read from the stored elements only when their properties are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    /// <summary>
    /// Diagnostic Object Global Data.
    /// </summary>
    public class DiagnosticObjectGlobalDataSource1_3 : IDiagnosticObjectGlobalDataSource
    {
        #region Class members

        // Enums
        private Dictionary<string, XElement> enums;

        // Formulas
        private Dictionary<string, XElement> formulas;

        // PhysicalDimensions
        private Dictionary<string, XElement> physicalDimensions;

        // Units
        private Dictionary<string, XElement> units;

        // DiagnosticObjectGroup
        private Dictionary<string, XElement> diagnosticObjectGroups;

        /// <summary>
        /// Builds all five dictionaries before any getter can run, so the getters never meet a null
        /// dictionary. A null string is not an error: it produces empty dictionaries, and every
        /// lookup on that instance then throws KeyNotFoundException.
        /// </summary>
        public DiagnosticObjectGlobalDataSource1_3(string xml)
        {
            if (xml == null)
            {
                AddEmptyCollections();
                return;
            }

            // The whole string is parsed into memory here, and malformed XML throws XmlException
            // out of the constructor.
            var glbData = XDocument.Load(new StringReader(xml));
            glbData.Root.Name.NamespaceName.Equals(GlbData1_3.Namespace.NamespaceName);

            // Only direct children of the root whose names carry the 1.3 namespace are collected.
            // Items nested deeper or written in another namespace are left out of the dictionaries
            // without any error.
            var root = glbData.Root;

            // Each Add method creates its own dictionary, so the order of these calls does not
            // matter, but all five must run for the getters to work.
            AddUnits(root.Elements(GlbData1_3.Elem.Unit));
            AddPhysicalDimensions(root.Elements(GlbData1_3.Elem.PhysicalDimension));
            AddFormulas(root.Elements(GlbData1_3.Elem.Formula));
            AddEnums(root.Elements(GlbData1_3.Elem.Enum));
            AddDiagnosticObjectGroups(root.Elements(GlbData1_3.Elem.DiagnosticObjectGroup));
        }

        /// <summary>
        /// Used only for null input, it leaves in place the same five dictionaries that the XML
        /// path would create, just empty.
        /// </summary>
        private void AddEmptyCollections()
        {
            enums               = new Dictionary<string, XElement>();
            formulas            = new Dictionary<string, XElement>();
            physicalDimensions  = new Dictionary<string, XElement>();
            units               = new Dictionary<string, XElement>();
            diagnosticObjectGroups = new Dictionary<string, XElement>();
        }

        private void AddEnums(IEnumerable<XElement> enums)
        {
            // The parameter shadows the field of the same name, so the field has to be reached
            // through this; without it, the assignment and the Add call would target the
            // IEnumerable parameter.
            this.enums              = new Dictionary<string, XElement>();

            foreach (XElement element in enums)
            {
                string globalId     = (string)element.Attribute(GlbData1_3.Attr.id);
                // Dictionary.Add throws ArgumentException for a second element with the same id,
                // and an element without an id attribute gives a null key and
                // ArgumentNullException. Either case aborts the constructor, and the same holds
                // for the formula, dimension, unit and group lists.
                this.enums.Add(globalId, element);
            }
        }

        private void AddFormulas(IEnumerable<XElement> formulas)
        {
            this.formulas           = new Dictionary<string, XElement>();

            foreach (XElement element in formulas)
            {
                string globalId     = (string)element.Attribute(GlbData1_3.Attr.id);
                this.formulas.Add(globalId, element);
            }
        }

        private void AddPhysicalDimensions(IEnumerable<XElement> physicalDimensions)
        {
            this.physicalDimensions = new Dictionary<string, XElement>();

            foreach (XElement element in physicalDimensions)
            {
                string globalId     = (string)element.Attribute(GlbData1_3.Attr.id);
                this.physicalDimensions.Add(globalId, element);
            }
        }

        private void AddUnits(IEnumerable<XElement> units)
        {
            this.units              = new Dictionary<string, XElement>();

            foreach (XElement element in units)
            {
                string globalId     = (string)element.Attribute(GlbData1_3.Attr.id);
                this.units.Add(globalId, element);
            }
        }

        private void AddDiagnosticObjectGroups(IEnumerable<XElement> dogs)
        {
            // Group elements are keyed like the other four kinds. The dictionaries use the default
            // string comparer, so ids match case-sensitively: "G1" and "g1" are different keys.
            this.diagnosticObjectGroups = new Dictionary<string, XElement>();

            foreach (XElement element in dogs)
            {
                string globalId     = (string)element.Attribute(GlbData1_3.Attr.id);
                this.diagnosticObjectGroups.Add(globalId, element);
            }
        }

        /// <summary>
        /// Get the Caption Id of the Unit
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public uint GetUnitCaptionId(string unitGlobalId)
        {
            // Unlike the physical-dimension and group variants, a unit whose Name element is
            // present must have non-empty CaptionRef text. Only a missing Name maps to 0.
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            XElement nameElement = units[unitGlobalId].Element(GlbData1_3.Elem.Name);
            // A unit without a Name element yields 0, so callers receive 0 as the "no caption"
            // value.
            if (nameElement == null) { return 0; } // Optional

            XElement captionRef = nameElement.Element(GlbData1_3.Elem.CaptionRef);

            // An empty CaptionRef, such as <CaptionRef/>, is rejected with ArgumentException
            // naming the unit id.
            if (captionRef == null || String.IsNullOrEmpty(captionRef.Value))
            {
                throw new ArgumentException($"CaptionRef must not be null or empty. Unit with id {unitGlobalId}");
            }

            // The explicit uint conversion parses the text with XML rules. "42" gives 42, while
            // "-1" throws OverflowException and "abc" throws FormatException.
            return (uint)captionRef;
        }

        /// <summary>
        /// Get the Default Caption of the Unit.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public string GetUnitDefaultCaption(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            // A missing Name or Caption gives an empty string, never null. A present Caption
            // returns its text unchanged.
            XElement name = units[unitGlobalId].Element(GlbData1_3.Elem.Name);
            if (name == null)
            {
                return "";  // Optional
            }

            XElement caption = name.Element(GlbData1_3.Elem.Caption);
            if (caption == null)
            {
                return "";  // Optional
            }

            return (string)caption;
        }

        /// <summary>
        /// Get the Physical Dimension of the Unit.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public string GetUnitPhysicalDimension(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            // Returns the id of the unit's physical dimension, taken from the globalDataRef
            // attribute of its PhysicalDimension child. An absent attribute converts to null.
            return (string)units[unitGlobalId]
                .Element(GlbData1_3.Elem.PhysicalDimension)
                .Attribute(GlbData1_3.Attr.globalDataRef);
        }

        /// <summary>
        /// Get the factor SI to Unit.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public double GetUnitFactorSiToUnit(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            // The double conversion parses with culture-independent XML rules, so "1000" and "1E3"
            // both give 1000 while "1,5" throws FormatException. A missing FactorSIToUnit element
            // throws ArgumentNullException.
            return (double)units[unitGlobalId].Element(GlbData1_3.Elem.FactorSIToUnit);
        }

        /// <summary>
        /// Get the offset SI to Unit.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public double GetUnitOffsetSiToUnit(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            // Read the same way as the factor. A missing OffsetSIToUnit element throws
            // ArgumentNullException rather than defaulting to 0.
            return (double)units[unitGlobalId].Element(GlbData1_3.Elem.OffsetSIToUnit);
        }

        /// <summary>
        /// Get the Number of Delta decimal.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public int GetUnitDeltaNumberOfDecimals(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            // Parsed as an int with XML rules, so "2" gives 2. A missing element throws
            // ArgumentNullException.
            return (int)units[unitGlobalId].Element(GlbData1_3.Elem.DeltaNumberOfDecimal);
        }

        /// <summary>
        /// Get the TRUE/FALSE to Invert calculation SI from Unit.
        /// </summary>
        /// <param name="unitGlobalId"></param>
        /// <returns></returns>
        public bool GetUnitInvertCalculationSIToUnit(string unitGlobalId)
        {
            if (!units.ContainsKey(unitGlobalId))
            {
                throw new KeyNotFoundException($"Unit with id {unitGlobalId} not found;");
            }

            XElement element = units[unitGlobalId].Element(GlbData1_3.Elem.InvertCalculationSIToUnit);
            // An empty element, as in <InvertCalculationSIToUnit/>, counts as false. Other text
            // goes through the bool conversion, which accepts true, false, 1 or 0 in any case and
            // throws FormatException for anything else. An absent element passes the empty-text
            // check and reaches that conversion, which throws ArgumentNullException.
            return ((string)element == "") ? false : (bool)element;
        }

        /// <summary>
        /// Get the  Caption Id of the Physical Dimension.
        /// </summary>
        /// <param name="pdGlobalId"></param>
        /// <returns></returns>
        public uint GetPhysicalDimensionCaptionId(string pdGlobalId)
        {
            if (!physicalDimensions.ContainsKey(pdGlobalId))
            {
                throw new KeyNotFoundException($"PhysicalDimension with id {pdGlobalId} not found;");
            }

            // For a physical dimension both Name and CaptionRef are optional, and either one
            // missing yields 0.
            XElement nameElement = physicalDimensions[pdGlobalId].Element(GlbData1_3.Elem.Name);
            if (nameElement == null) { return 0; } // Optional

            XElement captionRef = nameElement.Element(GlbData1_3.Elem.CaptionRef);
            if (captionRef == null) { return 0; } // Optional

            // Parsed like the unit caption id, so "42" gives 42.
            return (uint)captionRef;
        }

        /// <summary>
        /// Get the Default Caption of the Physical Dimension.
        /// </summary>
        /// <param name="pdGlobalId"></param>
        /// <returns></returns>
        public string GetPhysicalDimensionDefaultCaption(string pdGlobalId)
        {
            if (!physicalDimensions.ContainsKey(pdGlobalId))
            {
                throw new KeyNotFoundException($"PhysicalDimension with id {pdGlobalId} not found;");
            }

            // Same optional handling as units: a missing Name or Caption gives an empty string.
            XElement name = physicalDimensions[pdGlobalId].Element(GlbData1_3.Elem.Name);
            if (name == null)
            {
                return ""; // Optional
            }

            XElement caption = name.Element(GlbData1_3.Elem.Caption);
            if (caption == null)
            {
                return ""; // Optional
            }

            return (string)caption;
        }

        /// <summary>
        /// Get the Data size of the Enum.
        /// </summary>
        /// <param name="enumGlobalId"></param>
        /// <returns></returns>
        public byte GetEnumDataSize(string enumGlobalId)
        {
            if (!enums.ContainsKey(enumGlobalId))
            {
                throw new KeyNotFoundException($"Enum with id {enumGlobalId} not found;");
            }

            // The text is parsed as int and then narrowed to byte, so "8" gives 8. In the default
            // unchecked context a value such as 260 wraps to 4 instead of failing.
            return (byte)(int)enums[enumGlobalId].Element(GlbData1_3.Elem.DataSize);
        }

        /// <summary>
        /// Get the number of values of the Enum.
        /// </summary>
        /// <param name="enumGlobalId"></param>
        /// <returns></returns>
        public int GetEnumValuesCount(string enumGlobalId)
        {
            if (!enums.ContainsKey(enumGlobalId))
            {
                throw new KeyNotFoundException($"Enum with id {enumGlobalId} not found;");
            }

            // Counts the EnumValue children of InternalToPhys, the same elements GetEnumValues
            // walks. The count therefore matches the number of items that sequence yields.
            return enums[enumGlobalId].Element(GlbData1_3.Elem.InternalToPhys).Elements(GlbData1_3.Elem.EnumValue).Count();
        }

        /// <summary>
        /// Get the values of the Enum.
        /// </summary>
        /// <param name="enumGlobalId"></param>
        /// <returns></returns>
        public IEnumerable<IEnumValueData> GetEnumValues(string enumGlobalId)
        {
            if (!enums.ContainsKey(enumGlobalId))
            {
                throw new KeyNotFoundException($"Enum with id {enumGlobalId} not found;");
            }

            // The Select is deferred, so wrappers are built only when the result is enumerated.
            // Each enumeration creates fresh wrappers over the same stored elements.
            return enums[enumGlobalId]
                .Element(GlbData1_3.Elem.InternalToPhys)
                .Elements(GlbData1_3.Elem.EnumValue)
                .Select(x => (IEnumValueData)new EnumValueData(x));
        }

        /// <summary>
        /// Get the Name of the Enum.
        /// </summary>
        /// <param name="enumGlobalId"></param>
        /// <returns></returns>
        public IEnumName GetEnumName(string enumGlobalId)
        {
            if (!enums.ContainsKey(enumGlobalId))
            {
                throw new KeyNotFoundException($"Enum with id {enumGlobalId} not found;");
            }

            // The wrapper holds the Name element itself; its Caption and CaptionRef are read only
            // when those properties are used.
            return new EnumName(enums[enumGlobalId].Element(GlbData1_3.Elem.Name));
        }

        /// <summary>
        /// Get the Category of the Formula.
        /// </summary>
        /// <param name="formulaGlobalId"></param>
        /// <returns></returns>
        public string GetFormulaCategory(string formulaGlobalId)
        {
            if (!formulas.ContainsKey(formulaGlobalId))
            {
                throw new KeyNotFoundException($"Formula with id {formulaGlobalId} not found;");
            }

            // Returns the text of the Category child, or null when the formula has none.
            return (string)formulas[formulaGlobalId]
                .Element(GlbData1_3.Elem.Category);
        }

        /// <summary>
        /// Get the Formula.
        /// </summary>
        /// <param name="formulaGlobalId"></param>
        /// <returns></returns>
        public string GetFormulaExpression(string formulaGlobalId)
        {
            if (!formulas.ContainsKey(formulaGlobalId))
            {
                throw new KeyNotFoundException($"Formula with id {formulaGlobalId} not found;");
            }

            // The expression lives in a child element that has the same Formula name as the item
            // itself. The constructor took only root children, so this nested element is never
            // mistaken for a separate formula.
            return (string)formulas[formulaGlobalId]
                .Element(GlbData1_3.Elem.Formula);
        }

        public string GetCaption(uint captionId)
        {
            return null;
        }

        /// <summary>
        /// Get the  Caption Id of the Diagnostic Object Group.
        /// </summary>
        /// <param name="diagObjectGroupGlobalId"></param>
        /// <returns></returns>
        public uint GetDiagnosticObjectGroupCaptionId(string diagObjectGroupGlobalId)
        {
            if (!diagnosticObjectGroups.ContainsKey(diagObjectGroupGlobalId))
            {
                throw new KeyNotFoundException($"DiagnosticObjectGroup with id {diagObjectGroupGlobalId} not found;");
            }

            // As with physical dimensions, a missing Name or CaptionRef gives 0.
            XElement nameElement = diagnosticObjectGroups[diagObjectGroupGlobalId].Element(GlbData1_3.Elem.Name);
            if (nameElement == null) { return 0; } // Optional

            XElement captionRef = nameElement.Element(GlbData1_3.Elem.CaptionRef);
            if (captionRef == null) { return 0; } // Optional

            return (uint)captionRef;
        }

        /// <summary>
        /// Get the Default Caption of the Diagnostic Object Group.
        /// </summary>
        /// <param name="diagObjectGroupGlobalId"></param>
        /// <returns></returns>
        public string GetDiagnosticObjectGroupDefaultCaption(string diagObjectGroupGlobalId)
        {
            if (!diagnosticObjectGroups.ContainsKey(diagObjectGroupGlobalId))
            {
                throw new KeyNotFoundException($"DiagnosticObjectGroup with id {diagObjectGroupGlobalId} not found;");
            }

            XElement name = diagnosticObjectGroups[diagObjectGroupGlobalId].Element(GlbData1_3.Elem.Name);
            if (name == null)
            {
                return ""; // Optional
            }

            XElement caption = name.Element(GlbData1_3.Elem.Caption);
            if (caption == null)
            {
                return ""; // Optional
            }

            return (string)caption;
        }

        /// <summary>
        /// Get the Type of the Diagnostic Object Group.
        /// </summary>
        /// <param name="diagObjectGroupGlobalId"></param>
        /// <returns></returns>
        public string GetDiagnosticObjectGroupType(string diagObjectGroupGlobalId)
        {
            if (!diagnosticObjectGroups.ContainsKey(diagObjectGroupGlobalId))
            {
                throw new KeyNotFoundException($"DiagnosticObjectGroup with id {diagObjectGroupGlobalId} not found;");
            }

            // The group type is an unqualified attribute on the group element itself. When it is
            // absent, an empty string is returned rather than null.
            XAttribute type = diagnosticObjectGroups[diagObjectGroupGlobalId].Attribute(GlbData1_3.Attr.type);
            if (type == null) 
            { 
                return ""; // Optional
            }

            return (string)type;
        }

        #endregion Class members

        #region Nested Classes

        /// <summary>
        /// Read-only view over one EnumValue element. Nothing is cached, so each property reads and
        /// parses the XML again on every access.
        /// </summary>
        private class EnumValueData : IEnumValueData
        {
            private XElement enumValue;

            public EnumValueData(XElement element)
            {
                enumValue = element;
            }

            public string DefaultCaption
            {
                // Caption and Identifier sit under the Text child. When that child exists but
                // lacks the requested element, the string conversion gives null.
                get { return (string)enumValue.Element(GlbData1_3.Elem.Text).Element(GlbData1_3.Elem.Caption); }
            }

            public uint CaptionId
            {
                // The uint conversion requires CaptionRef to be present and numeric: "17" gives
                // 17, while a missing element throws ArgumentNullException.
                get { return (uint)enumValue.Element(GlbData1_3.Elem.Text).Element(GlbData1_3.Elem.CaptionRef); }
            }

            public ulong Value
            {
                // The raw enum value comes from the value attribute and is parsed as an unsigned
                // 64-bit number, so "255" gives 255 and "-1" throws OverflowException.
                get { return (ulong)enumValue.Attribute(GlbData1_3.Attr.value); }
            }

            public string Identifier
            {
                get { return (string)enumValue.Element(GlbData1_3.Elem.Text).Element(GlbData1_3.Elem.Identifier); }
            }
        }

        /// <summary>
        /// Wraps the enum's Name element and reads it on every access, just as EnumValueData does.
        /// </summary>
        private class EnumName : IEnumName
        {
            private XElement enumName;

            public EnumName(XElement element)
            {
                enumName = element;
            }

            public string Caption
            {
                get { return (string)enumName.Element(GlbData1_3.Elem.Caption); }
            }

            public uint CaptionRef
            {
                // A missing CaptionRef throws ArgumentNullException here, unlike the outer
                // getters, which map an absent CaptionRef to 0.
                get { return (uint)enumName.Element(GlbData1_3.Elem.CaptionRef); }
            }
        }

        #endregion Nested Classes

    }
}
