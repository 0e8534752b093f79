namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
    /// <summary>
    /// Contains classes that are directly associated with setting monitoring behavior
    /// </summary>
    class NamespaceDoc
    {
    }
}
