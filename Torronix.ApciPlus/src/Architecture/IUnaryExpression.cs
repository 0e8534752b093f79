namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// An expression that only contains a single child and is not meant to be paired together
    /// with other filter expressions
    /// </summary>
    public interface IUnaryExpression<I> : IFilterExpression<I> where I : IFilter
    {
        /// <summary>
        /// The child of the node. This is the actual filter or filter expression to evaluate.
        /// </summary>
        IFilterExpression<I> Child { get; }

        /// <summary>
        /// Replaces the expression that the unary expression was initialized with. 
        /// </summary>
        /// <param name="expression"></param>
        void Replace(IFilterExpression<I> expression);
    }
}
