namespace Torronix.ApciPlus.Tea2Plus.Results
{
    using Architecture.Results;
    using Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Represents the result of a define dynamic data identifier query.
    /// </summary>
    public class DefineDynamicDataIdentifierResult : IDefineDynamicDataIdentifierResult
    {
    }
}
