/*
 * A Tea2 (J1587) parameter: its code, caption and description, the binding that tells where it
 * lies in its node, and its value record. A parameter read from several nodes with one value lists
 * them all as source nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2.Entities;
using Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class Tea2Parameter : IParameterEx
    {
        private readonly Tea2ParameterId id;
        private readonly IValueRecord value;
        private readonly NodeIdList sourceNodes = new NodeIdList();
        /// <summary>
        /// Set by SetChanged and cleared by ResetChanged; Changed also reads the value record's own
        /// change flag, so a parameter can count as changed while this flag is false.
        /// </summary>
        private bool changed;

        /// <summary>
        /// The parameter as each source node holds it, so values that differ between nodes can be
        /// reported; a node added without its own parameter maps to this one.
        /// </summary>
        internal readonly Dictionary<ITea2NodeId, Tea2Parameter> nodeParameters = new Dictionary<ITea2NodeId, Tea2Parameter>();

        /// <summary>
        /// GUIVisible starts true; the binding, access mode and value record are fixed here and
        /// cannot be replaced later.
        /// </summary>
        public Tea2Parameter(string code, ParameterBinding parameterBinding, IValueRecord value, string caption, string description, AccessModeType accessMode)
        {
            id = new Tea2ParameterId(code);
            ParameterBinding = parameterBinding;
            this.value = value;
            Caption = caption;
            Description = description;
            AccessMode = accessMode;
            GUIVisible = true;
            // A ValueRecord instance is pointed back to this parameter; other IValueRecord kinds,
            // and a null value, are stored without that link.
            var record = value as ValueRecord.ValueRecord;
            if (record != null)
            {
                record.Parameter = this;
            }
        }

        public Tea2ParameterId Id => id;

        IParameterId IParameter.Id => id;

        public IValueRecord Value => value;

        public ParameterBinding ParameterBinding { get; }

        IParameterBinding IParameterEx.ParameterBinding => ParameterBinding;

        public AccessModeType AccessMode { get; }

        public PrimitiveValue PrimitiveValue
        {
            // Null when the value is not an IPrimitiveRecord, including when there is no value at
            // all, while the setter below throws in that case instead of ignoring the assignment.
            get { return (value as IPrimitiveRecord)?.Value; }
            set
            {
                var primitive = this.value as IPrimitiveRecord;
                if (primitive == null)
                {
                    throw new InvalidOperationException(string.Format("Parameter {0} has no primitive value.", id));
                }

                primitive.Value = value;
            }
        }

        /// <summary>
        /// False when the parameter was built without a value record; the XML exports then write
        /// their root elements with no content.
        /// </summary>
        public bool HasDefinition => value != null;

        public bool Changed => changed || (value != null && value.IsValueChanged);

        public void ResetChanged()
        {
            changed = false;
            value?.ResetValueChanged();
        }

        public void SetChanged()
        {
            changed = true;
        }

        public string Caption { get; internal set; }

        public string Description { get; internal set; }

        public bool AreTextsTranslated { get; internal set; }

        public bool GUIVisible { get; set; }

        /// <summary>
        /// The condition under which the parameter is shown, from the parameter data.
        /// </summary>
        public string DisplayCondition { get; internal set; }

        public IIndexable<INodeId> SourceNodes => sourceNodes;

        /// <summary>
        /// Adds a node the parameter was read from.
        /// </summary>
        internal void AddSourceNode(ITea2NodeId nodeId)
        {
            // The node maps to this parameter itself in nodeParameters.
            AddSourceNode(nodeId, this);
        }

        /// <summary>
        /// Adds a node the parameter was read from, with the parameter as that node holds it.
        /// </summary>
        internal void AddSourceNode(ITea2NodeId nodeId, Tea2Parameter nodeParameter)
        {
            // A node is listed once however often it is added, while its map entry is overwritten
            // each time; adding node 128 with parameter P and then with null leaves 128 listed
            // once and mapped to this parameter.
            if (!sourceNodes.Contains(nodeId))
            {
                sourceNodes.Add(nodeId);
            }

            nodeParameters[nodeId] = nodeParameter ?? this;
        }

        #region XML

        public string ExportGlobalObjectsToXml()
        {
            var record = value as IImportExportParameterValueRecord;
            return new XElement(GlbData1_0.Namespace + "GlobalData",
                                record == null ? Enumerable.Empty<XElement>() : record.ExportGlobalObjectsFromRecord()).ToString();
        }

        public string ExportDefinitionToXml()
        {
            var record = value as IImportExportParameterValueRecord;
            return new XElement(DataDef1_0.Namespace + "DataDefinition",
                                new XAttribute("parameterCode", id.Code),
                                record?.ExportDefinitionItem()).ToString();
        }

        public string ExportValueToXml()
        {
            return ExportValueToXml(false);
        }

        public string ExportValueToXml(bool useDefaultCaptions)
        {
            var record = value as IImportExportParameterValueRecord;
            return new XElement(ParameterValue1_0.Namespace + "ParameterValue",
                                new XAttribute("parameterCode", id.Code),
                                record == null ? null : record.ExportValueItem(useDefaultCaptions)).ToString();
        }

        public void ImportValueFromXml(string parameterValue)
        {
            // The string must parse to one root element with exactly one child, the value item, or
            // Parse or Single throws; the value record then takes that child.
            XElement parameter = XElement.Parse(parameterValue);
            ((IImportExportParameterValueRecord)value).ImportValueItem(parameter.Elements().Single());
        }

        #endregion XML

        public override bool Equals(object obj)
        {
            var other = obj as Tea2Parameter;
            // Equality needs the same code, compared without regard to case by Tea2ParameterId,
            // and equal value records; GetHashCode uses the id alone, which stays consistent since
            // equal parameters share their code.
            return other != null && id.Equals(other.id) && Equals(value, other.value);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            // Primitive records print as their PrimitiveValue, others through the record's own
            // ToString, after the code and an equals sign.
            return string.Format("{0}={1}", id.Code, value is IPrimitiveRecord ? (object)PrimitiveValue : value);
        }

        /// <summary>
        /// A List of node ids that also carries IIndexable, so sourceNodes can be handed out as
        /// SourceNodes without copying.
        /// </summary>
        [Serializable]
        private class NodeIdList : List<INodeId>, IIndexable<INodeId>
        {
        }
    }
}
