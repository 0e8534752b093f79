namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    /// <summary>
    /// Filter for parameters, placed in an IFilterExpression to choose which parameters a request
    /// or a data source returns.
    /// </summary>
    public interface IParameterFilter : IFilter
    {
    }
}
