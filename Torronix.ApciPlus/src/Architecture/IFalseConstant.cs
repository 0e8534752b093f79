namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Leaf expression that always evaluates to false and holds no filter.
    /// </summary>
    public interface IFalseConstant<I> : IFilterExpression<I> where I : IFilter
    {
    }
}
