/*
 * A coded parameter with a polymorphic value and the node ids it applies to.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;
using Torronix.GDSP.NAMS.Contract.Values;

namespace Torronix.GDSP.NAMS.Contract
{
    public class Parameter
    {
        public string Code { get; set; }
        [JsonConverter(typeof(ValueConverter))]
        public IValue Value { get; set; }
        [Required]
        [JsonConverter(typeof(NodeIdConverter))]
        public List<INodeId> NodeIds { get; set; }

        /// <summary>
        /// A null Code makes this null &lt; 4, which is false. A three-character code such as ABC
        /// gives true, and four or more characters give false.
        /// </summary>
        public bool IsTea2 => Code?.Length < 4;
    }
}
