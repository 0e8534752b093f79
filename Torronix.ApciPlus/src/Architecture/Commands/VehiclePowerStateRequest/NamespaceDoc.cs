namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest
{
    /// <summary>
    /// This is a class that is used only for documentation of the namespace
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
