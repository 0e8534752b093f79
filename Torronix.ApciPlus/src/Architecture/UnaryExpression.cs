/*
 * Inner node wrapping one subtree, as built by the Not factory; the operation is stored as given
 * and is not checked.
 */
using System;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable]
    public class UnaryExpression<I> : FilterExpression<I>, IUnaryExpression<I> where I : IFilter
    {
        public UnaryExpression(FilterOperation operation, IFilterExpression<I> child)
        {
            this.Child = child;
            this.OpType = operation;
        }

        public override void Accept(IExpressionVisitior<I> visitor)
        {
            visitor.Visit(this);
            this.Child.Accept(visitor);
            visitor.EndVisit(this);
        }

        public IFilterExpression<I> Child { get; internal set; }

        public override IFilterExpression<I> Clone()
        {
            // Clone copies the whole subtree, while Replace swaps the child in place, which
            // affects every tree that shares this node.
            return new UnaryExpression<I>(this.OpType, (FilterExpression<I>)this.Child.Clone());
        }

        public void Replace(IFilterExpression<I> expression)
        {
            this.Child = expression;
        }

        public override string ToString()
        {
            return $"{this.OpType}[{this.Child}]";
        }
    }
}
