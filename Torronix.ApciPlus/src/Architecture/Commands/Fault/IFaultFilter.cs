namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    /// <summary>
    /// Filter for fault codes, placed in an IFilterExpression to choose which faults a fault
    /// command reads, counts or clears.
    /// </summary>
    public interface IFaultFilter : IFilter
    {
    }
}
