/*
 * Leaf node standing for a constant false in a filter tree; it holds no filter, so Contains and
 * GetFilters skip it while ContainsOnly counts it as matching.
 */
using System;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable]
    public class FalseConstant<I> : FilterExpression<I>, IFalseConstant<I> where I : IFilter
    {
        public FalseConstant()
        {
            this.OpType = FilterOperation.False;
        }

        public override void Accept(IExpressionVisitior<I> visitor)
        {
            visitor.Visit(this);
        }

        public override IFilterExpression<I> Clone()
        {
            return new FalseConstant<I>();
        }

        public override string ToString()
        {
            return "False";
        }
    }
}
