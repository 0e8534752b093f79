namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    /// <summary>
    /// Contains classes that are directly associated with running tests
    /// on a vehicle. 
    /// </summary>
    class NamespaceDoc
    {
    }
}
