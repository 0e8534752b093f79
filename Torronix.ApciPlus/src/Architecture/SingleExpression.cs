/*
 * Leaf node of a filter tree holding one filter, which the query methods of the base class inspect
 * by type.
 */
using Newtonsoft.Json;
using System;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    ///     Class that contains a single filter
    /// </summary>
    [Serializable]
    [JsonObject]
    public class SingleExpression<I> : FilterExpression<I>, ISingleExpression<I> where I : IFilter
    {
        private I filterObject;

        /// <summary>
        ///     Default Constructor
        /// </summary>
        /// <param name="filter">the filter</param>
        public SingleExpression(I filter)
        {
            Check.NotNull.Require(FilterExpression<I>.log, filter, "filter");
            this.filterObject = filter;
            this.OpType = FilterOperation.FilterObject;
        }

        /// <summary>
        /// The parameterless constructor used for JSON sets nothing, so the filter is not checked
        /// for null and OpType keeps its default value.
        /// </summary>
        [JsonConstructor]
        internal SingleExpression()
        {
        }

        /// <summary>
        ///     Gets the stored filter
        /// </summary>
        public I FilterObject { get => this.filterObject; internal set => this.filterObject = value; }

        public override void Accept(IExpressionVisitior<I> visitor)
        {
            visitor.Visit(this);
        }

        public override IFilterExpression<I> Clone()
        {
            // Copies the held filter through IFilter.Clone and casts the result back to I, so the
            // copy holds whatever that Clone returns, which for StatusFilter is a new filter.
            return new SingleExpression<I>((I)this.filterObject.Clone());
        }

        public override string ToString()
        {
            return $"{this.FilterObject}";
        }
    }
}
