namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Leaf expression that always evaluates to true and holds no filter.
    /// </summary>
    public interface ITrueConstant<I> : IFilterExpression<I> where I : IFilter
    {
    }
}
