using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// An Interface to represent the basic expression
    /// </summary>
	public interface IFilterExpression<I> where I : IFilter
    {
        /// <summary>
        /// Accepts a visitor that can read the expression tree
        /// </summary>
        /// <param name="visitor"></param>
        void Accept(IExpressionVisitior<I> visitor);

        /// <summary>
        /// The operation of the filter object
        /// </summary>
        FilterOperation OpType { get; }

        /// <summary>
        /// The filter type that the expression tree contains
        /// </summary>
        Type FilterType { get; }

        /// <summary>
        /// This is a type-safe method for checking if a filter object/type is contained in the tree
        /// </summary>
        /// <typeparam name="Q"></typeparam>
        /// <param name="filter"></param>
        /// <returns></returns>
        bool Contains<Q>(Q filter) where Q : IFilter;

        /// <summary>
        /// Checks if a filter object/type is contained in the tree
        /// </summary>
        bool Contains(Type t);

        /// <summary>
        /// Returns all objects/types that are contained in the tree
        /// </summary>
        /// <typeparam name="F"></typeparam>
        /// <returns></returns>
        List<F> GetFilters<F>() where F : I;

        /// <summary>
        /// Clones the objects in the tree
        /// </summary>
        IFilterExpression<I> Clone();
    }
}
