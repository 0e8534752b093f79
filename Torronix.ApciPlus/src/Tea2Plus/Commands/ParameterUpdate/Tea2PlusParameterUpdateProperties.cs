/*
 * How a Tea2Plus parameter update reports and how it goes on after a failure: results per node or
 * per parameter; whether a failing node ends the whole update; whether a node's first failing
 * parameter ends the writing to that node.
 */
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterUpdate
{
    public class Tea2PlusParameterUpdateProperties : IParameterUpdateProperties
    {
        public ParameterUpdateResultLevel ResultLevel { get; set; }

        public bool AbortOnNodeError { get; set; }

        public bool AbortNodeOnFirstFailure { get; set; }
    }
}
