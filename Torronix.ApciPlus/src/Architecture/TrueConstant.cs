/*
 * Leaf node standing for a constant true; it holds no state, so Clone just creates a new instance
 * and tree queries find no filter in it.
 */
using System;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable]
    public class TrueConstant<I> : FilterExpression<I>, ITrueConstant<I> where I : IFilter
    {
        public TrueConstant()
        {
            this.OpType = FilterOperation.True;
        }

        public override void Accept(IExpressionVisitior<I> visitor)
        {
            visitor.Visit(this);
        }

        public override IFilterExpression<I> Clone()
        {
            return new TrueConstant<I>();
        }

        public override string ToString()
        {
            return "True";
        }
    }
}
