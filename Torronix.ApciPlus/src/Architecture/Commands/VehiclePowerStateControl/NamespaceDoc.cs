namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl
{
    using System.Runtime.CompilerServices;

    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
