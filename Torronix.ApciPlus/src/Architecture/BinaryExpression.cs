/*
 * Inner node that joins two subtrees under one operation, such as And or Or, and can swap either
 * child in place.
 */
using Newtonsoft.Json;
using System;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    ///     Class that contains two other expression
    /// </summary>
    [Serializable]
    public class BinaryExpression<I> : FilterExpression<I>, IBinaryExpression<I> where I : IFilter
    {
        /// <summary>
        ///     Default Constructor
        /// </summary>
        /// <param name="OpType">Type of operation</param>
        /// <param name="Left">left expression</param>
        /// <param name="Right">right expression</param>
        [JsonConstructor]
        internal BinaryExpression(FilterOperation OpType, IFilterExpression<I> Left, IFilterExpression<I> Right)
        {
            // The parameter names match the property names so that Json.NET can bind serialized
            // Left, Right and OpType values to this constructor.
            this.Left = Left;
            this.OpType = OpType;
            this.Right = Right;
        }

        public IFilterExpression<I> Left { get; private set; }

        public IFilterExpression<I> Right { get; private set; }

        public void ReplaceLeft(IFilterExpression<I> newLeft)
        {
            this.Left = newLeft;
        }

        public void ReplaceRight(IFilterExpression<I> newRight)
        {
            this.Right = newRight;
        }

        public override void Accept(IExpressionVisitior<I> visitor)
        {
            // Visits in pre-order with an end hook: Visit, then the whole left subtree, then the
            // right, then EndVisit. A null child set through the Replace methods makes this and
            // Clone throw.
            visitor.Visit(this);
            this.Left.Accept(visitor);
            this.Right.Accept(visitor);
            visitor.EndVisit(this);
        }

        public override IFilterExpression<I> Clone()
        {
            return new BinaryExpression<I>(this.OpType, this.Left.Clone(), this.Right.Clone());
        }

        public override string ToString()
        {
            // Example output: And[A, Or[B, C]].
            return $"{this.OpType}[{this.Left}, {this.Right}]";
        }
    }
}
