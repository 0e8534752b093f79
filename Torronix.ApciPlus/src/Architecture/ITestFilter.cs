namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Filter for on-vehicle tests, placed in an IFilterExpression to choose which tests a request
    /// or a data source returns.
    /// </summary>
    public interface ITestFilter : IFilter
    {
    }
}
