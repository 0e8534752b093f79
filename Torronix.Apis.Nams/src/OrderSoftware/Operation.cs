/*
 * Says what to order: an OperationType plus string parameters; the one-argument constructor starts
 * with an empty dictionary, so ToString has something to enumerate.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Nams.OrderSoftware
{
    public class Operation
    {
        public Dictionary<string, string> OperationParameters { get; set; }
        public OperationType Type { get; set; }

        public Operation(OperationType type, Dictionary<string, string> operationParameters)
        {
            OperationParameters = operationParameters;
            Type = type;
        }

        public Operation(OperationType type)
        {
            OperationParameters = new Dictionary<string, string>();
            Type = type;
        }

        public override string ToString()
        {
            // Example: Replace with one entry key to v gives "[Operation=Replace, key: v]", and
            // with no entries the text ends in ", ]".
            return $"[Operation={Type}, {string.Join(", ", OperationParameters.Select(d => d.Key + ": " + d.Value))}]";
        }
    }
}
