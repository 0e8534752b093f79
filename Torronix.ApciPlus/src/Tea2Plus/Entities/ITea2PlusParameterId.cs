using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    /// Identifies a Tea2Plus parameter by its parameter code.
    /// </summary>
    public interface ITea2PlusParameterId : IParameterId
    {
    }
}
