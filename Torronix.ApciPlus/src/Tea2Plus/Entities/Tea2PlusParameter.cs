/*
 * A Tea2Plus parameter: its code, its metadata (policy, presentation, definition and diagnostic
 * object groups), its value record and, when it was read or is to be written, the binding that
 * tells where it lies in each node (data identifier or memory range). A parameter found in several
 * nodes with one value lists them all as source nodes. Changes to the value are tracked by the
 * value record; SetChanged marks the parameter as changed as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusParameter : ITea2PlusParameter, IParameterEx
    {
        private readonly Tea2PlusParameterId id;
        private readonly IParameterMetadata metadata;
        private readonly Tea2PlusValueRecord value;
        private readonly NodeIdList sourceNodes = new NodeIdList();
        private readonly NodeBindings sourceNodesAndBindings = new NodeBindings();
        private bool changed;

        /// <summary>
        /// The parameter as each source node holds it (filled when values are read), so values that
        /// differ between nodes can be reported.
        /// </summary>
        internal readonly Dictionary<ITea2PlusNodeId, Tea2PlusParameter> nodeParameters = new Dictionary<ITea2PlusNodeId, Tea2PlusParameter>();

        /// <summary>
        /// A parameter built from its metadata; the value record is a copy of the definition's,
        /// bound to this parameter.
        /// </summary>
        internal Tea2PlusParameter(string code, IParameterMetadata metadata, bool areTextsTranslated)
        {
            id = new Tea2PlusParameterId(code);
            this.metadata = metadata;
            AreTextsTranslated = areTextsTranslated;
            GUIVisible = true;
            var definitionRecord = metadata?.Definition?.ValueRecord as Tea2PlusValueRecord;
            if (definitionRecord != null)
            {
                value = (Tea2PlusValueRecord)definitionRecord.Clone();
                if (!value.built)
                {
                    value.BuildParameterDefinition();
                }

                value.Parameter = this;
            }
        }

        public ITea2PlusParameterId Id => id;

        IParameterId IParameter.Id => id;

        public IValueRecord Value => value;

        internal IParameterMetadata Metadata => metadata;

        public PrimitiveValue PrimitiveValue
        {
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

        public bool HasDefinition => metadata?.Definition != null;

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

        public string Caption => metadata?.Presentation?.Caption?.ToString();

        public string Description => metadata?.Presentation?.Description?.ToString();

        public PolicyFlags PolicyFlags => metadata?.Policy?.Flags ?? PolicyFlags.NoFlags;

        public bool IsControllable => metadata?.Definition != null && metadata.Definition.IsControllable;

        /// <summary>
        /// Set from the parameter's policy when the parameter is built.
        /// </summary>
        public bool IsResetToDefaultSupported { get; internal set; }

        public bool IsComplex => value != null && !value.IsPrimitive;

        public bool GUIVisible { get; set; }

        public string DisplayCondition => ParameterBinding?.DisplayCondition;

        /// <summary>
        /// Set from the parameter's metadata when the parameter is built.
        /// </summary>
        public AudienceFlags Audiences { get; internal set; }

        public bool AreTextsTranslated { get; internal set; }

        public PresentationFlags PresentationFlags => metadata?.Presentation?.Flags ?? PresentationFlags.NoFlags;

        public AccessModeType AccessMode => metadata?.Definition?.AccessMode ?? AccessModeType.ReadOnly;

        public DiagnosticObjectGroupCollection DiagnosticObjectGroups => metadata?.DiagnosticObjectGroups;

        public IIndexable<ITea2PlusNodeId> SourceNodes => sourceNodes;

        IIndexable<INodeId> IParameter.SourceNodes => new NodeIdList(sourceNodes);

        /// <summary>
        /// The bytes the value was read from, in RawDataLayout.
        /// </summary>
        public byte[] RawData { get; set; }

        public DataLayout RawDataLayout { get; internal set; }

        /// <summary>
        /// The binding of the first source node.
        /// </summary>
        public IParameterBinding ParameterBinding => sourceNodesAndBindings.Values.FirstOrDefault();

        public Utilities.IReadOnlyDictionary<ITea2PlusNodeId, IParameterBinding> SourceNodesAndBindings => sourceNodesAndBindings;

        /// <summary>
        /// Adds a node the parameter was found in, with the binding it has there.
        /// </summary>
        internal void AddSourceNode(ITea2PlusNodeId nodeId, IParameterBinding binding)
        {
            if (!sourceNodesAndBindings.ContainsKey(nodeId))
            {
                sourceNodes.Add(nodeId);
                sourceNodesAndBindings.Add(nodeId, binding);
            }
        }

        /// <summary>
        /// The value as the ECU takes it: the bytes of the value in the byte order and alignment of
        /// the binding used for writing (data identifier unless a memory range is preferred and
        /// bound).
        /// </summary>
        public byte[] GetRawWriteData(ParameterAccessType preferredWriteAccess)
        {
            if (value == null)
            {
                throw new InvalidOperationException(string.Format("Parameter {0} has no value.", id));
            }

            IParameterBinding binding = ParameterBinding;
            DataLayout layout;
            int size;
            IAddressParameterBinding addressBinding = binding?.GetAddressBinding();
            IDIDParameterBinding didBinding = binding?.GetDIDBinding();
            if (addressBinding != null && (preferredWriteAccess == ParameterAccessType.Address || didBinding == null))
            {
                layout = new DataLayout(addressBinding.IsBigEndian, addressBinding.Alignment2, addressBinding.Alignment4,
                                        addressBinding.Alignment8, addressBinding.StructAlignment);
                size = (int)addressBinding.MemoryRange.Size;
            }
            else if (didBinding != null)
            {
                layout = new DataLayout(didBinding.IsBigEndian);
                size = (int)didBinding.DidDataSize;
            }
            else
            {
                layout = new DataLayout(true);
                size = value.DataSize;
            }

            var copy = (Tea2PlusValueRecord)value.Clone();
            copy.ChangeDataLayout(layout);
            DataLayout unused;
            byte[] data = copy.GetData(out unused);
            var result = new byte[size];
            Array.Copy(data, result, Math.Min(size, data.Length));
            return result;
        }

        #region XML

        public string ExportGlobalObjectsToXml()
        {
            var globalData = new XElement(GlbData1_3.Elem.DiagnosticObjectGlobalData);
            if (value != null)
            {
                foreach (XElement item in value.ExportGlobalObjectsFromRecord())
                {
                    var itemId = (string)item.Attribute(GlbData1_3.Attr.id);
                    if (!globalData.Elements(item.Name).Any(e => (string)e.Attribute(GlbData1_3.Attr.id) == itemId))
                    {
                        globalData.Add(item);
                    }
                }
            }

            return globalData.ToString();
        }

        public string ExportDefinitionToXml()
        {
            XmlVersion version = ParameterMetadataVersion.GetDataDefinitionVersion(ParameterMetadataVersion.V22);
            return new XElement(ParameterMetadata2_2.Elem.DataDefinition,
                                new XAttribute(ParameterMetadata2_2.Attr.parameterCode, id.Code),
                                value?.ExportDefinitionItem(version)).ToString();
        }

        public string ExportValueToXml()
        {
            return ExportValueToXml(false);
        }

        public string ExportValueToXml(bool useDefaultCaptions)
        {
            return new XElement(ParameterMetadata2_2.Elem.Parameter,
                                new XAttribute(ParameterMetadata2_2.Attr.parameterCode, id.Code),
                                value?.ExportValueItem(useDefaultCaptions)).ToString();
        }

        public void ImportValueFromXml(string parameterValue)
        {
            XElement parameter = XElement.Parse(parameterValue);
            value.ImportValueItem(parameter.Elements().Single());
        }

        #endregion XML

        public override bool Equals(object obj)
        {
            var other = obj as Tea2PlusParameter;
            return other != null && id.Equals(other.id) && Equals(value, other.value);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", id.Code, value is IPrimitiveRecord ? (object)PrimitiveValue : value);
        }

        /// <summary>
        /// The bindings by node, in the order the nodes were added.
        /// </summary>
        [Serializable]
        private class NodeBindings : Utilities.IReadOnlyDictionary<ITea2PlusNodeId, IParameterBinding>
        {
            private readonly List<KeyValuePair<ITea2PlusNodeId, IParameterBinding>> entries =
                new List<KeyValuePair<ITea2PlusNodeId, IParameterBinding>>();

            public IParameterBinding this[ITea2PlusNodeId key] => entries.First(e => e.Key.Equals(key)).Value;

            public int Count => entries.Count;

            public IIndexable<ITea2PlusNodeId> Keys => new IndexableList<ITea2PlusNodeId>(entries.Select(e => e.Key));

            public IIndexable<IParameterBinding> Values => new IndexableList<IParameterBinding>(entries.Select(e => e.Value));

            public bool ContainsKey(ITea2PlusNodeId key)
            {
                return entries.Any(e => e.Key.Equals(key));
            }

            public void Add(ITea2PlusNodeId key, IParameterBinding value)
            {
                entries.Add(new KeyValuePair<ITea2PlusNodeId, IParameterBinding>(key, value));
            }

            public IEnumerator<KeyValuePair<ITea2PlusNodeId, IParameterBinding>> GetEnumerator()
            {
                return entries.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        [Serializable]
        private class IndexableList<T> : List<T>, IIndexable<T>
        {
            public IndexableList(IEnumerable<T> items)
                : base(items)
            {
            }
        }

        [Serializable]
        private class NodeIdList : List<INodeId>, IIndexable<ITea2PlusNodeId>, IIndexable<INodeId>
        {
            public NodeIdList()
            {
            }

            public NodeIdList(IEnumerable<INodeId> nodeIds)
                : base(nodeIds)
            {
            }

            ITea2PlusNodeId IIndexable<ITea2PlusNodeId>.this[int index] => (ITea2PlusNodeId)this[index];

            IEnumerator<ITea2PlusNodeId> IEnumerable<ITea2PlusNodeId>.GetEnumerator()
            {
                return ConvertAll(id => (ITea2PlusNodeId)id).GetEnumerator();
            }
        }
    }
}
