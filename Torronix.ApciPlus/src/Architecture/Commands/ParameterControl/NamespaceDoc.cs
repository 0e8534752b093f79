namespace Torronix.ApciPlus.Architecture.Commands.ParameterControl
{
    /// <summary>
    /// Contains classes that are associated with setting and requesting control
    /// on parameters
    /// </summary>
    class NamespaceDoc
    {
    }
}
