namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    /// <summary>
    /// Contains classes that are directly associated with requesting the 
    /// tests that are avaiable for execution on a vehicle. 
    /// </summary>
    class NamespaceDoc
    {
    }
}
