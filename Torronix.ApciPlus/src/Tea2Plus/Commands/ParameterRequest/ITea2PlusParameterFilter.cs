using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest
{
    /// <summary>
    /// A parameter filter that Tea2Plus parameter requests understand.
    /// </summary>
    public interface ITea2PlusParameterFilter : IParameterFilter
    {
    }
}
