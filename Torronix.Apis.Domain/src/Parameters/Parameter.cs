using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Parameters.MetaData;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Domain.Parameters
{
    /// <summary>
    /// A parameter is identified only by its code; two parameters with the same code are equal even
    /// when group, value, metadata or source nodes differ.
    /// </summary>
    [Serializable()]
    public class Parameter
    {
        /// <summary>
        /// Once constructed cannot be changed.
        /// </summary>
        public string ParameterCode { get; }
        /// <summary>
        /// Once constructed cannot be changed.
        /// </summary>
        public IReadOnlyList<string> ParameterGroup { get; }
        /// <summary>
        /// The value is the only member that can be replaced after construction, and it does not
        /// affect equality or the hash code.
        /// </summary>
        public IValue Value { get; set; }
        /// <summary>
        /// Once constructed cannot be changed.
        /// </summary>
        public IMetaData MetaData { get; }
        public AccessModeType AccessMode { get; }

        /// <summary>
        /// Once constructed cannot be changed.
        /// </summary>
        public IReadOnlyList<NodeId> SourceNodes { get; }


        /// <summary>
        /// No argument is checked for null; a null code makes GetHashCode throw, and a null value
        /// or node list makes ToJsonObject throw.
        /// </summary>
        public Parameter(string parameterCode, 
            IReadOnlyList<string> parameterGroup, 
            IMetaData metaData, 
            IValue value, 
            AccessModeType accessMode,
            IReadOnlyList<NodeId> nodes)
        {
            MetaData = metaData;
            ParameterCode = parameterCode;
            ParameterGroup = parameterGroup;
            Value = value;
            AccessMode = accessMode;
            SourceNodes = nodes;
        }


        /// <summary>
        /// Uses an empty source node list, so the JSON carries an empty sourceNodes array.
        /// </summary>
        public Parameter(string parameterCode, 
            IReadOnlyList<string> parameterGroup, 
            IMetaData metaData, 
            IValue value, 
            AccessModeType accessMode)
            : this(parameterCode, parameterGroup, metaData, value, accessMode, new List<NodeId>())
        {
        }

        /// <summary>
        /// For a parameter known by its code and value alone, as NAMS sends it; its access mode is
        /// the default, read-only.
        /// </summary>
        public Parameter(string parameterCode,
            IReadOnlyList<string> parameterGroup = null,
            IMetaData metaData = null,
            IValue value = null,
            IReadOnlyList<NodeId> sourceNodes = null)
            : this(parameterCode, parameterGroup, metaData, value, default(AccessModeType), sourceNodes ?? new List<NodeId>())
        {
        }

        public override bool Equals(object obj)
        {
            var other = obj as Parameter;

            // Matching is ordinal and case-sensitive, and it must stay consistent with the hash of
            // the code below.
            return other != null && string.Equals(ParameterCode, other.ParameterCode);
        }

        public override int GetHashCode()
        {
            return ParameterCode.GetHashCode();
        }

        public JObject ToJsonObject()
        {
            dynamic jobj = new JObject();

            // code
            jobj.code = ParameterCode;

            // value
            jobj.value= Value.ToJsonObject();

            // sourceNodes
            jobj.sourceNodes = new JArray();
            
            // Each node is written in list order, so the array order follows SourceNodes.
            foreach (var n in SourceNodes)
            {
                dynamic jNode = new JObject();

                // A node that is neither a MidId nor a NodeNameId still adds an empty object to
                // the array.
                switch (n)
                {
                    case MidId mid:
                        // for MidId naming decision is 'mid'
                        jNode.mid = Convert.ToInt32(mid.Mid);
                        break;
                    case NodeNameId name:
                        // for NodeNameId naming decision is 'family' for .Family and 'type' for .Type and 'position'
                        jNode.family = Convert.ToInt32(name.Family);
                        jNode.type= Convert.ToInt32(name.Type);
                        jNode.position= Convert.ToInt32(name.Position);
                        break;
                }

                jobj.sourceNodes.Add(jNode);
            }

            return jobj;
        }
    }
}
