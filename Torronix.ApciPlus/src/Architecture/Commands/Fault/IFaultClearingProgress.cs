namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    /// <summary>
    /// Progress of clearing the fault memory of one node.
    /// </summary>
    public interface IFaultClearingProgress : INodeProgress
    {
    }
}
