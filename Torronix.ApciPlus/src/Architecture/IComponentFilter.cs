namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Filter for components, placed in an IFilterExpression to choose which component captions
    /// a data source returns.
    /// </summary>
    public interface IComponentFilter : IFilter
    {
    }
}
