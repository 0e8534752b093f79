/*
 * Parameter update options: a result level plus two abort switches, one for node errors and one
 * for a node's first failure.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    public interface IParameterUpdateProperties
    {
        ParameterUpdateResultLevel ResultLevel { get; set; }

        bool AbortOnNodeError { get; set; }

        bool AbortNodeOnFirstFailure { get; set; }
    }

    /// <summary>
    /// NodeResultLevel is 0, so a default-initialized ResultLevel holds it.
    /// </summary>
    public enum ParameterUpdateResultLevel
    {
        NodeResultLevel = 0,
        ParameterResultLevel = 1
    }
}
