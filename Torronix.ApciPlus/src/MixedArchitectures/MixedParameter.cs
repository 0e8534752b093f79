/*
 * A parameter read through both architectures with the same value. It presents the Tea2Plus
 * parameter, which carries the richer definition, and reports the nodes of both readouts as its
 * source nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.MixedArchitectures
{
    /// <summary>
    /// Every member except SourceNodes forwards to the Tea2Plus parameter, so reads and writes of
    /// the value, the changed flag and GUIVisible all act on that one object. The Tea2 parameter is
    /// only consulted in the constructor for its source nodes and is not kept afterwards.
    /// </summary>
    public class MixedParameter : IParameter
    {
        private readonly IParameter tea2PlusParameter;
        private readonly NodeIds sourceNodes = new NodeIds();

        public MixedParameter(Tea2PlusParameter tea2PlusParameter, Tea2Parameter tea2Parameter)
        {
            this.tea2PlusParameter = tea2PlusParameter;
            // The Tea2 parameter is read through the IParameter interface, the same way as the
            // Tea2Plus one, to get at its SourceNodes.
            IParameter tea2 = tea2Parameter;
            // The Tea2Plus nodes come first, in their own order, so they lead the merged list.
            sourceNodes.AddRange(this.tea2PlusParameter.SourceNodes);
            // Only Tea2 nodes that are not already listed are appended. For example, Tea2Plus
            // nodes [A, B] and Tea2 nodes [B, C] give [A, B, C].
            sourceNodes.AddRange(tea2.SourceNodes.Where(id => !sourceNodes.Contains(id)));
        }

        public IParameterId Id => tea2PlusParameter.Id;

        public IValueRecord Value => tea2PlusParameter.Value;

        public AccessModeType AccessMode => tea2PlusParameter.AccessMode;

        public PrimitiveValue PrimitiveValue
        {
            get { return tea2PlusParameter.PrimitiveValue; }
            // The new value is written to the Tea2Plus parameter only, and the Tea2 parameter
            // passed to the constructor keeps its old value. Changed and ResetChanged likewise
            // reflect only the Tea2Plus side.
            set { tea2PlusParameter.PrimitiveValue = value; }
        }

        public bool HasDefinition => tea2PlusParameter.HasDefinition;

        public bool Changed => tea2PlusParameter.Changed;

        public void ResetChanged()
        {
            tea2PlusParameter.ResetChanged();
        }

        public void SetChanged()
        {
            tea2PlusParameter.SetChanged();
        }

        public string Caption => tea2PlusParameter.Caption;

        public string Description => tea2PlusParameter.Description;

        public bool AreTextsTranslated => tea2PlusParameter.AreTextsTranslated;

        public bool GUIVisible
        {
            get { return tea2PlusParameter.GUIVisible; }
            set { tea2PlusParameter.GUIVisible = value; }
        }

        public string DisplayCondition => tea2PlusParameter.DisplayCondition;

        public string ExportGlobalObjectsToXml()
        {
            return tea2PlusParameter.ExportGlobalObjectsToXml();
        }

        public string ExportDefinitionToXml()
        {
            return tea2PlusParameter.ExportDefinitionToXml();
        }

        public string ExportValueToXml()
        {
            return tea2PlusParameter.ExportValueToXml();
        }

        public string ExportValueToXml(bool useDefaultCaptions)
        {
            return tea2PlusParameter.ExportValueToXml(useDefaultCaptions);
        }

        public void ImportValueFromXml(string parameterValue)
        {
            tea2PlusParameter.ImportValueFromXml(parameterValue);
        }

        /// <summary>
        /// This hands out the merged list built in the constructor, not either parameter's own
        /// SourceNodes.
        /// </summary>
        public IIndexable<INodeId> SourceNodes => sourceNodes;

        public override string ToString()
        {
            return tea2PlusParameter.ToString();
        }

        /// <summary>
        /// The class body is empty, so the inherited List members are what satisfy IIndexable. That
        /// lets the list be returned directly as SourceNodes.
        /// </summary>
        private class NodeIds : List<INodeId>, IIndexable<INodeId>
        {
        }
    }
}
