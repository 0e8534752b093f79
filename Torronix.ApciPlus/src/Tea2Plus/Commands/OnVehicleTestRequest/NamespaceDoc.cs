namespace Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest
{
    /// <summary>
    /// Only exist for documentation
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
