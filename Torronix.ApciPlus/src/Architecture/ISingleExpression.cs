/*
 * A filter expression that exposes one filter object of its own filter type I.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface ISingleExpression<I> : IFilterExpression<I> where I : IFilter
    {
        I FilterObject { get; }
    }
}
